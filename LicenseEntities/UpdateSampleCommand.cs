/*
 * Serializable Command carrying a SamplePath and SampleData bytes, without bitmap data.
 */
using System;
using System.Runtime.Serialization.Formatters.Binary;

namespace LicenseEntities
{
  [Serializable]
  public class UpdateSampleCommand : Command
  {
    public string SamplePath { get; set; }

    public byte[] SampleData { get; set; }
  }
}
