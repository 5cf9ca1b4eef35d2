/*
 * Request that sends the packages in use as ThirdPartyLicenseInfo items, derived from Command.
 */
using System.Collections.Generic;

namespace LicenseEntities
{
    [System.Serializable]
    public class GetThirdPartyLicenseInfoCommand : Command
    {
        public IEnumerable<ThirdPartyLicenseInfo> UsedPackages { get; set; }
    }
}
