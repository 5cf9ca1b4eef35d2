/*
 * Vendor record that repeats Vendor's three contact strings as its own members, not through
 * inheritance, and adds license handler details; ReportToMails is a list of string pairs, so
 * duplicate keys are allowed.
 */
using System;
using System.Collections.Generic;

namespace LicenseEntities
{
    [Serializable]
    public class VendorEx
    {
        #region Public Members

        public string CompanyName { get; set; }

        public string ContactName { get; set; }

        public string ContactEmailAddress { get; set; }

        public string LicenseHandlerName { get; set; }

        public string LicenseHandlerEmailAddress { get; set; }

        public bool LicenseHandlerRequired { get; set; }

        public List<KeyValuePair<string, string>> ReportToMails { get; set; }

        #endregion
    }
}
