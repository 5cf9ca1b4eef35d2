/*
 * Serializable Response with a boolean Success flag, false unless assigned.
 */
using System;

namespace LicenseEntities
{
  [Serializable]
  public class UpdateSample3dmResponse : Response
  {
    public bool Success { get; set; }
  }
}
