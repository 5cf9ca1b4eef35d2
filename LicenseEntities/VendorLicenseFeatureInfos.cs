/*
 * Holds one vendor's license features plus an optional InheritVendorId, which is null when absent.
 */
using System;
using System.Collections.Generic;

namespace LicenseEntities
{
    [Serializable]
    public class VendorLicenseFeatureInfos
    {
        public VendorLicenseFeatureInfos()
        {
            // Starting with an empty list lets callers add features at once; the public setter can
            // still replace it with null.
            LicenseFeatures = new List<LicenseFeatureInfo>();
        }

        public int VendorId { get; set; }

        public int? InheritVendorId { get; set; }

        public List<LicenseFeatureInfo> LicenseFeatures { get; set; }
    }
}
