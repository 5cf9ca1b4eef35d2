/*
 * Serializable Command with no fields; the per-user variant adds a UserID.
 */
using System;
using System.Runtime.Serialization.Formatters.Binary;

namespace LicenseEntities
{
  [Serializable]
  public class GetCurrentUserLicenseRawEndDateCommand : Command
  {
    public GetCurrentUserLicenseRawEndDateCommand()
    {
    }
  }
}
