/*
 * Serializable Command with Name plus nullable RhinoVersion, Success and Signed, each null unless
 * set.
 */
using System;

namespace LicenseEntities
{
  [Serializable]
  public class GetCurrentRhinoBuilds2Command : Command
  {
    public string Name { get; set; }
    public int? RhinoVersion { get; set; }
    public bool? Success { get; set; }
    public bool? Signed { get; set; }
  }
}
