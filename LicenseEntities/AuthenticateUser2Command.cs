/*
 * Serializable Command carrying an email address and a password, both as strings.
 */
using System;
using System.Security.Cryptography;

namespace LicenseEntities
{
  [Serializable]
  public class AuthenticateUser2Command : Command
  {
    public string EmailAddress { get; set; }

    public string Password { get; set; }
  }
}
