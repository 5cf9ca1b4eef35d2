/*
 * Serializable Response returning a UserAuthenticationLevel, shaped exactly like
 * AuthenticateUser2Response.
 */
using System;
using System.Security.Cryptography;

namespace LicenseEntities
{
  [Serializable]
  public class AuthenticateUserResponse : Response
  {
    public UserAuthenticationLevel Result { get; set; }
  }
}
