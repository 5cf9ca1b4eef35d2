/*
 * Serializable Command with a VendorCode declared as a public field rather than a property.
 */
using System;

namespace LicenseEntities
{
  [Serializable]
  public class GetVendorIdForVendorCodeCommand : Command
  {
    public string VendorCode;
  }
}
