/*
 * Serializable Response returning a single Vendor object besides the inherited ErrorMessage.
 */
using System;

namespace LicenseEntities
{
  [Serializable]
  public class GetVendorInformationResponse : Response
  {
    public Vendor Vendor { get; set; }
  }
}
