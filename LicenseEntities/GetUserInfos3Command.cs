/*
 * Serializable Command with no fields, shaped exactly like GetUserInfos2Command.
 */
using System;
using System.Runtime.Serialization.Formatters.Binary;

namespace LicenseEntities
{
  [Serializable]
  public class GetUserInfos3Command : Command
  {
    public GetUserInfos3Command()
    {
    }
  }
}
