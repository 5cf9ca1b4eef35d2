/*
 * Serializable Command whose single payload is a VendorCode string.
 */
using System;
using System.Runtime.Serialization.Formatters.Binary;

namespace LicenseEntities
{
  [Serializable]
  public class SetVendorCodeCommand : Command
  {
    public string VendorCode { get; set; }
  }
}
