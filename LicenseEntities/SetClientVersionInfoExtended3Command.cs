/*
 * Serializable Command carrying RhinoVersion as a string, unlike the int build fields.
 */
using System;

namespace LicenseEntities
{
  [Serializable]
  public class SetClientVersionInfoExtended3Command : Command
  {
    public string RhinoVersion { get; set; }
  }
}
