/*
 * Serializable Response with a boolean Result, false unless assigned.
 */
using System;

namespace LicenseEntities
{
  [Serializable]
  public class UpdateExistingLicenseTypesResponse : Response
  {
    public bool Result { get; set; }
  }
}
