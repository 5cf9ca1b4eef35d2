/*
 * Serializable Command with the same email and password fields as AuthenticateUser2Command.
 */
using System;
using System.Security.Cryptography;

namespace LicenseEntities
{
  [Serializable]
  public class AuthenticateUserCommand : Command
  {
    public string EmailAddress { get; set; }

    public string Password { get; set; }
  }
}
