/*
 * Serializable Command with no fields; only its type identifies the request.
 */
using System;

namespace LicenseEntities
{
  [Serializable]
  public class RefreshConnectionCommand : Command
  {
    public RefreshConnectionCommand()
    {
    }
  }
}
