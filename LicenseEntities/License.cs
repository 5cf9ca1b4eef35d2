/*
 * Pairs the raw bytes of a license file with a LicenseResult outcome code.
 */
using System;

namespace LicenseEntities
{
    [Serializable]
    public class License
    {
        public byte[] LicenseFile { get; set; }
        public LicenseResult Result { get; set; }
    }
}
