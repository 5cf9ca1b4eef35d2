/*
 * Serializable Command with no fields; only its type identifies the request.
 */
using System;
using System.Runtime.Serialization.Formatters.Binary;

namespace LicenseEntities
{
  [Serializable]
  public class GetUserInfos2Command : Command
  {
    public GetUserInfos2Command()
    {
    }
  }
}
