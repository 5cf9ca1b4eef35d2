/*
 * Serializable Command with the same two fields as SendConfirmationMailCommand.
 */
using System;

namespace LicenseEntities
{
  [Serializable]
  public class SendConfirmationMailExCommand : Command
  {
    public string EmailAddress { get; set; }

    public string Password { get; set; }
  }
}
