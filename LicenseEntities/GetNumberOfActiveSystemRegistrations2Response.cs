/*
 * Serializable Response returning an int Result, zero when left unassigned.
 */
using System;

namespace LicenseEntities
{
  [Serializable]
  public class GetNumberOfActiveSystemRegistrations2Response : Response
  {
    public int Result { get; set; }
  }
}
