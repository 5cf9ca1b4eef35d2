/*
 * Serializable Response returning RhinoBuild items as an IEnumerable; the 2 variant uses
 * RhinoBuild2 instead.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace LicenseEntities
{
  [Obsolete("Use GetCurrentRhinoBuilds2Response instead")]
  [Serializable]
  public class GetCurrentRhinoBuildsResponse : Response
  {
    public IEnumerable<RhinoBuild> Result { get; set; }
  }
}
