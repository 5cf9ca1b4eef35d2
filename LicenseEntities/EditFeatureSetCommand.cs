/*
 * Serializable Command carrying a FeatureSet object together with a separate OriginalName string.
 */
using System;
using System.Runtime.Serialization.Formatters.Binary;

namespace LicenseEntities
{
  [Serializable]
  public class EditFeatureSetCommand : Command
  {
    public string OriginalName { get; set; }

    public FeatureSet FeatureSet { get; set; }
  }
}
