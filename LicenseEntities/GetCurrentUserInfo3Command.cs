/*
 * Serializable Command with no payload; only its type identifies the request.
 */
using System;
using System.Runtime.Serialization.Formatters.Binary;

namespace LicenseEntities
{
  [Serializable]
  public class GetCurrentUserInfo3Command : Command
  {
    public GetCurrentUserInfo3Command()
    {
    }
  }
}
