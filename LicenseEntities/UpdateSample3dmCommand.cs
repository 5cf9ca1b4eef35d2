/*
 * Serializable Command carrying a SamplePath with both SampleData and SampleBitmapData byte
 * arrays.
 */
using System;
using System.Runtime.Serialization.Formatters.Binary;

namespace LicenseEntities
{
  [Serializable]
  public class UpdateSample3dmCommand : Command
  {
    public string SamplePath { get; set; }

    public byte[] SampleData { get; set; }

    public byte[] SampleBitmapData { get; set; }
  }
}
