/*
 * Serializable Command with SpecialVersion and Name strings plus an IsDefault flag, false unless
 * set.
 */
using System;
using System.Runtime.Serialization.Formatters.Binary;

namespace LicenseEntities
{
  [Serializable]
  public class CopyFeatureSetCommand : Command
  {
    public string SpecialVersion { get; set; }

    public string Name { get; set; }

    public bool IsDefault { get; set; }
  }
}
