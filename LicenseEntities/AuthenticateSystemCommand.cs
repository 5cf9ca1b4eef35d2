/*
 * Serializable Command whose only payload is a SystemId string.
 */
using System;
using System.Security.Cryptography;

namespace LicenseEntities
{
  [Serializable]
  public class AuthenticateSystemCommand : Command
  {
    public string SystemId { get; set; }
  }
}
