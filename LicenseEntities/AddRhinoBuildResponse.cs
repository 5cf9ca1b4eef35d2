/*
 * Serializable Response that returns an integer Id alongside the inherited ErrorMessage.
 */
using System;

namespace LicenseEntities
{
  [Obsolete("Use AddRhinoBuild2Response instead")]
  [Serializable]
  public class AddRhinoBuildResponse : Response
  {
    public int Id { get; set; }
  }
}
