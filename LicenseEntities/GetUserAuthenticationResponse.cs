/*
 * Serializable Response returning a UserAuthenticationLevel, just like AuthenticateUserResponse.
 */
using System;

namespace LicenseEntities
{
  [Serializable]
  public class GetUserAuthenticationResponse : Response
  {
    public UserAuthenticationLevel Result { get; set; }
  }
}
