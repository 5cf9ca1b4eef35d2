/*
 * Serializable Response returning a MailSendExResult together with a LicenseHandlerName string.
 */
using System;

namespace LicenseEntities
{
  [Serializable]
  public class SendConfirmationMailExResponse : Response
  {
    public MailSendExResult Result { get; set; }

    public string LicenseHandlerName { get; set; }
  }
}
