/*
 * Serializable Response returning a list of UserInfo2 objects in UserInfos.
 */
using System;
using System.Collections.Generic;

namespace LicenseEntities
{
  [Serializable]
  public class GetUserInfos2Response : Response
  {
    public List<UserInfo2> UserInfos { get; set; }
  }
}
