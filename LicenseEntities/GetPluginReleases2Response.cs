/*
 * Serializable Response returning a list of PluginRelease2 items in Result.
 */
using System;
using System.Collections.Generic;

namespace LicenseEntities
{
  [Serializable]
  public class GetPluginReleases2Response : Response
  {
    public List<PluginRelease2> Result { get; set; }

  }
}
