/*
 * Serializable Response reporting a UserCreationResult, a ConfirmationCodeSendingResult and a
 * LicenseHandlerName string together.
 */
using System;

namespace LicenseEntities
{
  [Serializable]
  public class CreateAccountExResponse : Response
  {
    public UserCreationResult Result { get; set; }

    public ConfirmationCodeSendingResult ConfirmationSendingResult { get; set; }

    public string LicenseHandlerName { get; set; }
  }
}
