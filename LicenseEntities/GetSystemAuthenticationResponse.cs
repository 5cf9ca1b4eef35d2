/*
 * Serializable Response returning a SystemAuthenticationLevel, just like
 * AuthenticateSystemResponse.
 */
using System;

namespace LicenseEntities
{
  [Serializable]
  public class GetSystemAuthenticationResponse : Response
  {
    public SystemAuthenticationLevel Result { get; set; }
  }
}
