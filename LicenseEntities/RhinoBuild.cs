/*
 * Build record marked Obsolete, so any use raises a compiler warning pointing to RhinoBuild2; it
 * holds the same members as RhinoBuild2 except BuildJob.
 */
using System;

namespace LicenseEntities
{
    [Serializable]
    [Obsolete("Use RhinoBuild2 instead")]
    public class RhinoBuild
    {
        public int Id { get; set; }
        public string Name { get; set; }

        public DateTime CoreTimeStamp { get; set; }

        public string CommitHash { get; set; }

        public string RhinoSvnVersion { get; set; }

        public int RhinoVersion { get; set; }

        public DateTime PublishTime { get; set; }

        public bool WasSuccessful { get; set; }
        public bool IsSigned { get; set; }
    }
}
