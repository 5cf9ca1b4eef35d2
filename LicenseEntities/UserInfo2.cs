/*
 * Extends UserInfo with a user GUID and keeps the base's serializable fields.
 */
using System;

namespace LicenseEntities
{
    [Serializable]
    public class UserInfo2 : UserInfo
    {
        public Guid UserGUID { get; set; }
    }
}
