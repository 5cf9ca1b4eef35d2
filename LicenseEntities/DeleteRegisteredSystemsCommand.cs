/*
 * Serializable Command whose single payload is a UserId string.
 */
using System;

namespace LicenseEntities
{
  [Serializable]
  public class DeleteRegisteredSystemsCommand : Command
  {
    public string UserId { get; set; }
  }
}
