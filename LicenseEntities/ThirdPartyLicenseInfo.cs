/*
 * A serializable triple of name, version and license text, with no behaviour.
 */
using System;

namespace LicenseEntities
{
    [Serializable]
    public class ThirdPartyLicenseInfo
    {
        public string Name { get; set; }
        public string Version { get; set; }
        public string License { get; set; }
    }
}
