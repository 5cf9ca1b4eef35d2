/*
 * Serializable Response returning RhinoBuild2 items, the same element type as
 * GetCurrentRhinoBuilds2Response.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace LicenseEntities
{
  [Serializable]
  public class GetCurrentRhinoBuildsRestrictedResponse : Response
  {
    public IEnumerable<RhinoBuild2> Result { get; set; }
  }
}
