/*
 * Serializable Command with no fields; its constructor only chains to Command's.
 */
using System;
using System.Security.Cryptography;

namespace LicenseEntities
{
  [Serializable]
  public class GetUserGUIDCommand : Command
  {
    public GetUserGUIDCommand()
      : base()
    {
    }
  }
}
