/*
 * Serializable Response returning a MailSendResult, without any LicenseHandlerName.
 */
using System;

namespace LicenseEntities
{
  [Serializable]
  public class SendConfirmationMailResponse : Response
  {
    public MailSendResult Result { get; set; }
  }
}
