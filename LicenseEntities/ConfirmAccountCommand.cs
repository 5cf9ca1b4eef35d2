/*
 * Serializable Command carrying email address, password and confirmation code strings.
 */
using System;

namespace LicenseEntities
{
  [Serializable]
  public class ConfirmAccountCommand : Command
  {
    public string EmailAddress { get; set; }

    public string Password { get; set; }

    public string ConfirmationCode { get; set; }
  }
}
