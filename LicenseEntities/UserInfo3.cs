/*
 * Adds an optional license end date to UserInfo2; it is null when not set.
 */
using System;

namespace LicenseEntities
{
    [Serializable]
    public class UserInfo3 : UserInfo2
    {
        public DateTime? LicenseEndDate { get; set; }
    }
}
