/*
 * Serializable Response with a boolean Result, false unless it is assigned.
 */
using System;

namespace LicenseEntities
{
  [Serializable]
  public class CheckVendorCodeResponse : Response
  {
    public bool Result { get; set; }
  }
}
