/*
 * Serializable Command whose single payload is a SamplePath string.
 */
using System;
using System.Runtime.Serialization.Formatters.Binary;

namespace LicenseEntities
{
  [Serializable]
  public class GetSampleBitmapCommand : Command
  {
    public string SamplePath { get; set; }
  }
}
