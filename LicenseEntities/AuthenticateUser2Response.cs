/*
 * Serializable Response returning a UserAuthenticationLevel Result plus the inherited
 * ErrorMessage.
 */
using System;
using System.Security.Cryptography;

namespace LicenseEntities
{
  [Serializable]
  public class AuthenticateUser2Response : Response
  {
    public UserAuthenticationLevel Result { get; set; }
  }
}
