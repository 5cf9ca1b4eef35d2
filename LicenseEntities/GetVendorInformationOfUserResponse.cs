/*
 * Serializable Response returning a Vendor object, same shape as GetVendorInformationResponse.
 */
using System;

namespace LicenseEntities
{
  [Serializable]
  public class GetVendorInformationOfUserResponse : Response
  {
    public Vendor Vendor { get; set; }
  }
}
