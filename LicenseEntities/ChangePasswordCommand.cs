/*
 * Serializable Command carrying email address, confirmation code and password strings together.
 */
using System;

namespace LicenseEntities
{
  [Serializable]
  public class ChangePasswordCommand : Command
  {
    public string EmailAddress { get; set; }

    public string ConfirmationCode { get; set; }

    public string Password { get; set; }
  }
}
