/*
 * Serializable Command with no fields; only its type identifies the request.
 */
using System;
using System.Runtime.Serialization.Formatters.Binary;

namespace LicenseEntities
{
  [Serializable]
  public class GetSpecialVersionsCommand : Command
  {
    public GetSpecialVersionsCommand()
    {
    }
  }
}
