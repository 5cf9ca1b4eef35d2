/*
 * Serializable Command with no fields, unlike AuthenticateUserCommand with its credentials.
 */
using System;

namespace LicenseEntities
{
  [Serializable]
  public class GetUserAuthenticationCommand : Command
  {
    public GetUserAuthenticationCommand()
    {
    }
  }
}
