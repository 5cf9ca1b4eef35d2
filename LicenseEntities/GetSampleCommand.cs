/*
 * Serializable Command carrying a SamplePath string, just like GetSampleBitmapCommand.
 */
using System;
using System.Runtime.Serialization.Formatters.Binary;

namespace LicenseEntities
{
  [Serializable]
  public class GetSampleCommand : Command
  {
    public string SamplePath { get; set; }
  }
}
