/*
 * Serializable Command whose single payload is an Email string.
 */
using System;

namespace LicenseEntities
{
  [Serializable]
  public class CheckEmailExistsCommand : Command
  {
    public string Email { get; set; }
  }
}
