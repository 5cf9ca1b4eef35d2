/*
 * One named license feature with a string value; both members are plain strings.
 */
using System;

namespace LicenseEntities
{
    [Serializable]
    public class LicenseFeatureInfo
    {
        public string LicenseFeatureName { get; set; }
        public string LicenseFeatureValue { get; set; }
    }
}
