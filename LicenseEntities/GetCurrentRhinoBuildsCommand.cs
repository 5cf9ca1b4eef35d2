/*
 * Serializable Command with the same Name and nullable RhinoVersion, Success and Signed fields as
 * the 2 variant.
 */
using System;

namespace LicenseEntities
{
  [Obsolete("Use GetCurrentRhinoBuilds2Command instead")]
  [Serializable]
  public class GetCurrentRhinoBuildsCommand : Command
  {
    public string Name { get; set; }
    public int? RhinoVersion { get; set; }
    public bool? Success { get; set; }
    public bool? Signed { get; set; }
  }
}
