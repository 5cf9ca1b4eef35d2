/*
 * Serializable Response returning only a UserCreationResult besides the inherited ErrorMessage.
 */
using System;

namespace LicenseEntities
{
  [Serializable]
  public class CreateAccountResponse : Response
  {
    public UserCreationResult Result { get; set; }
  }
}
