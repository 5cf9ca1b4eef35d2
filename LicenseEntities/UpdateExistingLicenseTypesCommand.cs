/*
 * Serializable Command carrying the ExistingLicenseTypes as a list of strings.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization.Formatters.Binary;

namespace LicenseEntities
{
  [Serializable]
  public class UpdateExistingLicenseTypesCommand : Command
  {
    public List<string> ExistingLicenseTypes { get; set; }
  }
}
