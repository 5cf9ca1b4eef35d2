/*
 * Serializable Command with one int VendorId, declared as a public field, not a property.
 */
using System;

namespace LicenseEntities
{
  [Serializable]
  public class GeVendorCodeForVendorIdCommand : Command
  {
    public int VendorId;
  }
}
