/*
 * Serializable Response returning a list of VendorLicenseFeatureInfos entries in FeatureInfo.
 */
using System;
using System.Collections.Generic;

namespace LicenseEntities
{
  [Serializable]
  public class GetVendorFeatureInfoResponse : Response
  {
    public List<VendorLicenseFeatureInfos> FeatureInfo { get; set; }
  }
}
