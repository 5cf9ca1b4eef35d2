/*
 * Serializable Response returning a License object, same shape as GetLicense2Response.
 */
using System;

namespace LicenseEntities
{
  [Serializable]
  public class GetLicenseResponse : Response
  {
    public License License { get; set; }
  }
}
