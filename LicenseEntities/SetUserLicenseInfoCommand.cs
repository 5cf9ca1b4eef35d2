/*
 * Serializable Command for an int UserID with LicenseInfo string pairs, matching
 * GetUserLicenseInfoResponse.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization.Formatters.Binary;

namespace LicenseEntities
{
  [Serializable]
  public class SetUserLicenseInfoCommand : Command
  {
    public int UserID { get; set; }

    public List<Tuple<string, string>> LicenseInfo { get; set; }
  }
}
