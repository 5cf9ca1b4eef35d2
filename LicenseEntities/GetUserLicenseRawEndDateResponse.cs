/*
 * Serializable Response with a nullable DateTime EndDate, null unless assigned.
 */
using System;

namespace LicenseEntities
{
  [Serializable]
  public class GetUserLicenseRawEndDateResponse : Response
  {
    public DateTime? EndDate { get; set; }
  }
}
