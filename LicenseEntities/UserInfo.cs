/*
 * A serializable user record of numeric id, e-mail, name, company and vendor code; subclasses add
 * further fields.
 */
using System;

namespace LicenseEntities
{
    [Serializable]
    public class UserInfo
    {
        public int UserID { get; set; }
        public string EmailAddress { get; set; }
        public string Name { get; set; }
        public string Company { get; set; }
        public string VendorCode { get; set; }
    }
}
