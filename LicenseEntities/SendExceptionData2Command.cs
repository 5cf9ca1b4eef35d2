/*
 * Serializable Command splitting exception reports into Vendor, Expiration, PluginVersion,
 * CoreVersion and ExceptionText strings; Expiration is a string, not a DateTime.
 */
using System;

namespace LicenseEntities
{
  [Serializable]
  public class SendExceptionData2Command : Command
  {
    public string Vendor { get; set; }
    public string Expiration { get; set; }
    public string PluginVersion { get; set; }
    public string CoreVersion { get; set; }
    public string ExceptionText { get; set; }
  }
}
