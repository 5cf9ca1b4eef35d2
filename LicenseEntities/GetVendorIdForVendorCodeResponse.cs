/*
 * Serializable Response returning an int VendorID, zero unless assigned.
 */
using System;

namespace LicenseEntities
{
  [Serializable]
  public class GetVendorIdForVendorCodeResponse : Response
  {
    public int VendorID { get; set; }
  }
}
