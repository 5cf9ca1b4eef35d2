/*
 * Serializable Response returning a single UserInfo2 object, not UserInfo3, in UserInfo.
 */
using System;

namespace LicenseEntities
{
  [Serializable]
  public class GetCurrentUserInfoResponse : Response
  {
    public UserInfo2 UserInfo { get; set; }
  }
}
