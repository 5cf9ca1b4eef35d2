/*
 * Serializable Command carrying EmailAddress and Name strings, without any password.
 */
using System;

namespace LicenseEntities
{
  [Serializable]
  public class SendPasswordChangeConfirmationMailCommand : Command
  {
    public string EmailAddress { get; set; }

    public string Name { get; set; }
  }
}
