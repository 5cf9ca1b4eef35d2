/*
 * Serializable Command whose single payload is an int LicenseDuration.
 */
using System;

namespace LicenseEntities
{
  [Serializable]
  public class SetLicenseDurationCommand : Command
  {
    public int LicenseDuration { get; set; }
  }
}
