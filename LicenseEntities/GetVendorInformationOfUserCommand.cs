/*
 * Serializable Command identifying the user by a UserEmailAddress string.
 */
using System;
using System.Runtime.Serialization.Formatters.Binary;

namespace LicenseEntities
{
  [Serializable]
  public class GetVendorInformationOfUserCommand : Command
  {
    public string UserEmailAddress { get; set; }
  }
}
