/*
 * Serializable Response returning a list of UserInfo objects, the unnumbered type.
 */
using System;
using System.Collections.Generic;

namespace LicenseEntities
{
  [Serializable]
  public class GetUserInfosResponse : Response
  {
    public List<UserInfo> UserInfos { get; set; }
  }
}
