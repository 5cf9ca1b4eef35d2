/*
 * Serializable Response returning a SampleInfo object together with raw SampleData bytes.
 */
using System;

namespace LicenseEntities
{
  [Serializable]
  public class GetSampleResponse : Response
  {
    public SampleInfo SampleInfo { get; set; }

    public byte[] SampleData { get; set; }
  }
}
