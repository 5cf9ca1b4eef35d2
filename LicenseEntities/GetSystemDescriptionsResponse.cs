/*
 * Serializable Response returning the system descriptions as a list of strings.
 */
using System;
using System.Collections.Generic;

namespace LicenseEntities
{
  [Serializable]
  public class GetSystemDescriptionsResponse : Response
  {
    public List<string> SystemDescriptions { get; set; }
  }
}
