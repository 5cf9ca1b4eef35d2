/*
 * Serializable Response returning an array of FeatureSet objects in FeatureSet.
 */
using System;

namespace LicenseEntities
{
  [Serializable]
  public class GetFeatureSet2Response : Response
  {
    public FeatureSet[] FeatureSet { get; set; }
  }
}
