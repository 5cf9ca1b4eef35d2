/*
 * Serializable Command with the Name and nullable fields of GetCurrentRhinoBuilds2Command plus a
 * sequence of Tokens strings.
 */
using System;
using System.Collections.Generic;

namespace LicenseEntities
{
  [Serializable]
  public class GetCurrentRhinoBuildsRestrictedCommand : Command
  {
    public string Name { get; set; }
    public int? RhinoVersion { get; set; }
    public bool? Success { get; set; }
    public bool? Signed { get; set; }
    public IEnumerable<string> Tokens { get; set; }
  }
}
