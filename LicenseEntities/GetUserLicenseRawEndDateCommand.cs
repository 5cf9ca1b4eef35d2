/*
 * Serializable Command naming a user by int UserID, zero unless set.
 */
using System;
using System.Runtime.Serialization.Formatters.Binary;

namespace LicenseEntities
{
  [Serializable]
  public class GetUserLicenseRawEndDateCommand : Command
  {
    public int UserID { get; set; }
  }
}
