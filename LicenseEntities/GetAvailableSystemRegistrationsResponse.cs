/*
 * Serializable Response returning an int Result, shaped exactly like the 2 variant.
 */
using System;

namespace LicenseEntities
{
  [Serializable]
  public class GetAvailableSystemRegistrationsResponse : Response
  {
    public int Result { get; set; }
  }
}
