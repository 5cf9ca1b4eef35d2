/*
 * Serializable Response returning a VendorCode typed String, the same type as string.
 */
using System;

namespace LicenseEntities
{
  [Serializable]
  public class GetVendorCodeForVendorIdResponse : Response
  {
    public String VendorCode { get; set; }
  }
}
