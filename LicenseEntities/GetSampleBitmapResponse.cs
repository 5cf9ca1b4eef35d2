/*
 * Serializable Response returning raw bytes in SampleBitmapData, null unless assigned.
 */
using System;

namespace LicenseEntities
{
  [Serializable]
  public class GetSampleBitmapResponse : Response
  {
    public byte[] SampleBitmapData { get; set; }
  }
}
