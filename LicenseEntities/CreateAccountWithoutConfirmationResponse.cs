/*
 * Serializable Response returning a UserCreationResult together with a ConfirmationCode string.
 */
using System;

namespace LicenseEntities
{
  [Serializable]
  public class CreateAccountWithoutConfirmationResponse : Response
  {
    public UserCreationResult Result { get; set; }

    public string ConfirmationCode { get; set; }
  }
}
