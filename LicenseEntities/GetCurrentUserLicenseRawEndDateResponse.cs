/*
 * Serializable Response with a nullable DateTime EndDate, null when not assigned.
 */
using System;

namespace LicenseEntities
{
  [Serializable]
  public class GetCurrentUserLicenseRawEndDateResponse : Response
  {
    public DateTime? EndDate { get; set; }
  }
}
