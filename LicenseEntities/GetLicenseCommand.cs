/*
 * Serializable Command carrying only a Version string, without any VendorCode.
 */
using System;

namespace LicenseEntities
{
  [Serializable]
  public class GetLicenseCommand : Command
  {
    public string Version { get; set; }
  }
}
