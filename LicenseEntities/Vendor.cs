/*
 * Vendor contact details held as three strings: company name, contact name and contact email
 * address.
 */
using System;

namespace LicenseEntities
{
    [Serializable]
    public class Vendor
    {
        #region Public Members

        public string CompanyName { get; set; }

        public string ContactName { get; set; }

        public string ContactEmailAddress { get; set; }

        #endregion
    }
}
