/*
 * Serializable Response returning the special versions as a list of strings.
 */
using System;
using System.Collections.Generic;

namespace LicenseEntities
{
  [Serializable]
  public class GetSpecialVersionsResponse : Response
  {
    public List<string> SpecialVersions { get; set; }
  }
}
