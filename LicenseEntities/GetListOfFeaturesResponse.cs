/*
 * Serializable Response returning the Features as a list of strings.
 */
using System;
using System.Collections.Generic;

namespace LicenseEntities
{
  [Serializable]
  public class GetListOfFeaturesResponse : Response
  {
    public List<string> Features { get; set; }
  }
}
