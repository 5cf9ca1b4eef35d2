/*
 * Serializable Command carrying SystemId and SystemDescription strings, both null unless set.
 */
using System;

namespace LicenseEntities
{
  [Serializable]
  public class RegisterSystemCommand : Command
  {
    public string SystemId { get; set; }

    public string SystemDescription { get; set; }
  }
}
