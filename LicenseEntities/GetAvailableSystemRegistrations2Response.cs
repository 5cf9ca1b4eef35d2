/*
 * Serializable Response returning an int Result, zero unless it is assigned.
 */
using System;

namespace LicenseEntities
{
  [Serializable]
  public class GetAvailableSystemRegistrations2Response : Response
  {
    public int Result { get; set; }
  }
}
