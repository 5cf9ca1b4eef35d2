/*
 * Serializable Response returning a FeatureSet array, the same shape as the 2 variant.
 */
using System;

namespace LicenseEntities
{
  [Serializable]
  public class GetFeatureSetResponse : Response
  {
    public FeatureSet[] FeatureSet { get; set; }
  }
}
