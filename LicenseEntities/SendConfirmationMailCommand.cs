/*
 * Serializable Command carrying EmailAddress and Password strings, both null unless set.
 */
using System;

namespace LicenseEntities
{
  [Serializable]
  public class SendConfirmationMailCommand : Command
  {
    public string EmailAddress { get; set; }

    public string Password { get; set; }
  }
}
