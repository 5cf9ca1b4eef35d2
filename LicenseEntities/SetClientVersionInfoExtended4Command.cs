/*
 * Serializable Command whose single payload is a WindowsVersion string.
 */
using System;

namespace LicenseEntities
{
  [Serializable]
  public class SetClientVersionInfoExtended4Command : Command
  {
    public string WindowsVersion { get; set; }
  }
}
