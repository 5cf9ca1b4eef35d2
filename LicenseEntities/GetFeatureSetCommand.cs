/*
 * Serializable Command with no fields, unlike GetFeatureSet2Command with its string parameter.
 */
using System;
using System.Runtime.Serialization.Formatters.Binary;

namespace LicenseEntities
{
  [Serializable]
  public class GetFeatureSetCommand : Command
  {
    public GetFeatureSetCommand()
    {
    }
  }
}
