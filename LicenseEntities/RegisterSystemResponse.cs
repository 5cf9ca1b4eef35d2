/*
 * Serializable Response returning a SystemRegistrationResult besides the inherited ErrorMessage.
 */
using System;

namespace LicenseEntities
{
  [Serializable]
  public class RegisterSystemResponse : Response
  {
    public SystemRegistrationResult Result { get; set; }
  }
}
