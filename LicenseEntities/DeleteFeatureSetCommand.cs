/*
 * Serializable Command carrying a whole FeatureSet object rather than just a name.
 */
using System;
using System.Runtime.Serialization.Formatters.Binary;

namespace LicenseEntities
{
  [Serializable]
  public class DeleteFeatureSetCommand : Command
  {
    public FeatureSet FeatureSet { get; set; }
  }
}
