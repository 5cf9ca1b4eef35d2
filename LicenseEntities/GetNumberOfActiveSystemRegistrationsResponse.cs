/*
 * Serializable Response returning an int Result, shaped like the 2 variant.
 */
using System;

namespace LicenseEntities
{
  [Serializable]
  public class GetNumberOfActiveSystemRegistrationsResponse : Response
  {
    public int Result { get; set; }
  }
}
