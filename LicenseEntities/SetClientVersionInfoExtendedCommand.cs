/*
 * Serializable Command carrying SpecialBuildVersion, Platform, CIJobId and SVNRevision, all typed
 * as strings.
 */
using System;

namespace LicenseEntities
{
  [Serializable]
  public class SetClientVersionInfoExtendedCommand : Command
  {
    public string SpecialBuildVersion { get; set; }

    public string Platform { get; set; }

    public string CIJobId { get; set; }

    public string SVNRevision { get; set; }
  }
}
