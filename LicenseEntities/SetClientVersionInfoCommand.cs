/*
 * Serializable Command carrying ClientVersionInfo and UserName strings, both null unless set.
 */
using System;

namespace LicenseEntities
{
  [Serializable]
  public class SetClientVersionInfoCommand : Command
  {
    public string ClientVersionInfo { get; set; }

    public string UserName { get; set; }
  }
}
