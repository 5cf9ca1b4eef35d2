/*
 * Serializable Response returning a list of UserInfo3 objects in UserInfos.
 */
using System;
using System.Collections.Generic;

namespace LicenseEntities
{
  [Serializable]
  public class GetUserInfos3Response : Response
  {
    public List<UserInfo3> UserInfos { get; set; }
  }
}
