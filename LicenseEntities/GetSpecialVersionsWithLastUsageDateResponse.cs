/*
 * Serializable Response returning a list of SpecialVersionLastUsageDate entries instead of plain
 * version strings.
 */
using System;
using System.Collections.Generic;

namespace LicenseEntities
{
  [Serializable]
  public class GetSpecialVersionsWithLastUsageDateResponse : Response
  {
    public List<SpecialVersionLastUsageDate> SpecialVersionLastUsageDates { get; set; }
  }
}
