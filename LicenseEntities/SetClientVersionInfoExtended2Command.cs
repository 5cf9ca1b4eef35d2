/*
 * Serializable Command whose single payload is a LicenseVersion string.
 */
using System;

namespace LicenseEntities
{
  [Serializable]
  public class SetClientVersionInfoExtended2Command : Command
  {
    public string LicenseVersion { get; set; }
  }
}
