/*
 * Serializable Response returning a UserConfirmationResult alongside the inherited ErrorMessage.
 */
using System;

namespace LicenseEntities
{
  [Serializable]
  public class ConfirmAccountResponse : Response
  {
    public UserConfirmationResult Result { get; set; }
  }
}
