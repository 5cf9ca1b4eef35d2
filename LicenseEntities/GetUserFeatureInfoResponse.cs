/*
 * Serializable Response returning FeatureInfo as a list of string pairs.
 */
using System;
using System.Collections.Generic;

namespace LicenseEntities
{
  [Serializable]
  public class GetUserFeatureInfoResponse : Response
  {
    public List<Tuple<string, string>> FeatureInfo { get; set; }
  }
}
