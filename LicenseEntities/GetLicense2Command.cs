/*
 * Serializable Command carrying Version and VendorCode strings, both null unless set.
 */
using System;

namespace LicenseEntities
{
  [Serializable]
  public class GetLicense2Command : Command
  {
    public string Version { get; set; }

    public string VendorCode { get; set; }
  }
}
