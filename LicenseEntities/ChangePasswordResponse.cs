/*
 * Serializable Response returning a PasswordChangeResult value plus the inherited ErrorMessage.
 */
using System;

namespace LicenseEntities
{
  [Serializable]
  public class ChangePasswordResponse : Response
  {
    public PasswordChangeResult Result { get; set; }
  }
}
