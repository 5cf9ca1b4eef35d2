/*
 * Serializable Response returning a list of SampleInfo entries, null unless assigned.
 */
using System;
using System.Collections.Generic;

namespace LicenseEntities
{
  [Serializable]
  public class GetAvailableSamplesResponse : Response
  {
    public List<SampleInfo> SampleInfos { get; set; }
  }
}
