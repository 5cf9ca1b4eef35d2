/*
 * Serializable Response returning a single UserInfo3 object in its UserInfo property.
 */
using System;

namespace LicenseEntities
{
  [Serializable]
  public class GetCurrentUserInfo3Response : Response
  {
    public UserInfo3 UserInfo { get; set; }
  }
}
