/*
 * Serializable Command keyed by int VendorID, with FeatureInfo pairs of string and nullable bool.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization.Formatters.Binary;

namespace LicenseEntities
{
  [Serializable]
  public class SetVendorFeatureInfoCommand : Command
  {
    public int VendorID { get; set; }

    public List<Tuple<string, bool?>> FeatureInfo { get; set; }
  }
}
