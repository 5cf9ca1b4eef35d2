/*
 * Describes one sample file; its size is a long, so files above about 2 GB fit, and the MD5 hash
 * is kept as a string.
 */
using System;

namespace LicenseEntities
{
    [Serializable]
    public class SampleInfo
    {
        public string Name { get; set; }
        public string RelativePath { get; set; }

        public long FileSizeInBytes { get; set; }

        public string MD5Hash { get; set; }
        public string YouTubeLink { get;set; }
    }
}
