/*
 * Serializable Response returning a list of PluginRelease items, not PluginRelease2.
 */
using System;
using System.Collections.Generic;

namespace LicenseEntities
{
  [Serializable]
  public class GetPluginReleasesResponse : Response
  {
    public List<PluginRelease> Result { get; set; }

  }
}
