/*
 * Serializable Response returning a single VendorCode string besides the inherited ErrorMessage.
 */
using System;

namespace LicenseEntities
{
  [Serializable]
  public class GetVendorCodeResponse : Response
  {
    public string VendorCode { get; set; }
  }
}
