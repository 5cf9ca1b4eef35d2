/*
 * Serializable Response with a Guid Result, Guid.Empty unless assigned.
 */
using System;

namespace LicenseEntities
{
  [Serializable]
  public class StartSessionResponse : Response
  {
    public Guid Result { get; set; }
  }
}
