/*
 * Serializable Command keyed by int VendorID, with LicenseInfo as a list of string pairs.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization.Formatters.Binary;

namespace LicenseEntities
{
  [Serializable]
  public class SetVendorLicenseInfoCommand : Command
  {
    public int VendorID { get; set; }

    public List<Tuple<string, string>> LicenseInfo { get; set; }
  }
}
