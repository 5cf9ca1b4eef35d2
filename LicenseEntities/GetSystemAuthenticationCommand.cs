/*
 * Serializable Command with no fields, unlike AuthenticateSystemCommand, which sends a SystemId.
 */
using System;

namespace LicenseEntities
{
  [Serializable]
  public class GetSystemAuthenticationCommand : Command
  {
    public GetSystemAuthenticationCommand()
    {
    }
  }
}
