/*
 * Build record holding identity, timestamps, commit and version data plus success and signing
 * flags; BuildJob has no initializer here, unlike AddRhinoBuild2Command, so it starts null.
 */
using System;

namespace LicenseEntities
{
    [Serializable]
    public class RhinoBuild2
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
        public string BuildJob { get; set; }
    }
}
