/*
 * Serializable Command for an int UserID with FeatureInfo pairs whose bool? second item can be
 * null.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization.Formatters.Binary;

namespace LicenseEntities
{
  [Serializable]
  public class SetUserFeatureInfoCommand : Command
  {
    public int UserID { get; set; }

    public List<Tuple<string, bool?>> FeatureInfo { get; set; }
  }
}
