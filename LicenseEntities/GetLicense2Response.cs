/*
 * Serializable Response returning a single License object besides the inherited ErrorMessage.
 */
using System;

namespace LicenseEntities
{
  [Serializable]
  public class GetLicense2Response : Response
  {
    public License License { get; set; }
  }
}
