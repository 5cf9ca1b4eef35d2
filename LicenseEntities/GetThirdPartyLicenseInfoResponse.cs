/*
 * Reply carrying ThirdPartyLicenseInfo items as an enumerable Result, derived from Response.
 */
using System;
using System.Collections.Generic;

namespace LicenseEntities
{
    [Serializable]
    public class GetThirdPartyLicenseInfoResponse : Response
    {
        public IEnumerable<ThirdPartyLicenseInfo> Result { get; set; }
    }
}
