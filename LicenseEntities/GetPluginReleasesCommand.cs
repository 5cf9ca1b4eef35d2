/*
 * Serializable Command with no fields, structurally identical to GetPluginReleases2Command.
 */
using System;

namespace LicenseEntities
{
  [Serializable]
  public class GetPluginReleasesCommand : Command
  {
    public GetPluginReleasesCommand()
    {
    }
  }
}
