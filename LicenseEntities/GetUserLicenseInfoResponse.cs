/*
 * Serializable Response returning LicenseInfo as a list of string pairs.
 */
using System;
using System.Collections.Generic;

namespace LicenseEntities
{
  [Serializable]
  public class GetUserLicenseInfoResponse : Response
  {
    public List<Tuple<string, string>> LicenseInfo { get; set; }
  }
}
