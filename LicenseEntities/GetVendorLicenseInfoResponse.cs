/*
 * Serializable Response returning VendorLicenseFeatureInfos entries in LicenseInfo, same element
 * type as the feature variant.
 */
using System;
using System.Collections.Generic;

namespace LicenseEntities
{
  [Serializable]
  public class GetVendorLicenseInfoResponse : Response
  {
    public List<VendorLicenseFeatureInfos> LicenseInfo { get; set; }
  }

}
