/*
 * Serializable Response returning a PasswordChangeMailSendResult besides the inherited
 * ErrorMessage.
 */
using System;

namespace LicenseEntities
{
  [Serializable]
  public class SendPasswordChangeConfirmationMailResponse : Response
  {
    public PasswordChangeMailSendResult Result { get; set; }
  }
}
