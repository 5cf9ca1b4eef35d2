/*
 * Serializable Response reporting a SystemAuthenticationLevel Result next to the inherited
 * ErrorMessage.
 */
using System;
using System.Security.Cryptography;

namespace LicenseEntities
{
  [Serializable]
  public class AuthenticateSystemResponse : Response
  {
    public SystemAuthenticationLevel Result { get; set; }
  }
}
