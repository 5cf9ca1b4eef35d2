/*
 * Serializable Command carrying a SessionId Guid; when left unset it is Guid.Empty.
 */
using System;

namespace LicenseEntities
{
  [Serializable]
  public class EndSessionCommand : Command
  {
    public Guid SessionId { get; set; }
  }
}
