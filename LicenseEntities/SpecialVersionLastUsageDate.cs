/*
 * Usage record whose members are all strings, including RhinoVersion and Date, so nothing here
 * parses or checks them.
 */
using System;

namespace LicenseEntities
{
    [Serializable]
    public class SpecialVersionLastUsageDate
    {
        public string Name { get; set; }
        public string RhinoVersion { get; set; }
        public string Platform { get; set; }
        public string Date { get; set; }
    }
}
