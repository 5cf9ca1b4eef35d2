/*
 * Request payload, derived from Command, holding one build's details; only BuildJob has an
 * initializer, so it reads "UNSET" unless a caller assigns it.
 */
using System;

namespace LicenseEntities
{
    [Serializable]
    public class AddRhinoBuild2Command : Command
    {
        public string Name { get; set; }
        public DateTime CoreTimeStamp { get; set; }
        public string CommitHash { get; set; }
        public string RhinoSvnVersion { get; set; }
        public int RhinoVersion { get; set; }
        public DateTime PublishTime { get; set; }
        public bool Signed { get; set; }
        public string BuildJob { get; set; } = "UNSET";
    }
}
