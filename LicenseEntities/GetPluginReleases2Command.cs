/*
 * Serializable Command with no fields; its type alone names the request.
 */
using System;

namespace LicenseEntities
{
  [Serializable]
  public class GetPluginReleases2Command : Command
  {
    public GetPluginReleases2Command()
    {
    }
  }
}
