/*
 * Serializable Command whose single payload is a VendorCode string.
 */
using System;

namespace LicenseEntities
{
  [Serializable]
  public class CheckVendorCodeCommand : Command
  {
    public string VendorCode { get; set; }
  }
}
