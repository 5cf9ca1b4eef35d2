/*
 * Serializable Response with a boolean Result; a new instance defaults to false.
 */
using System;

namespace LicenseEntities
{
  [Serializable]
  public class CheckEmailExistsResponse : Response
  {
    public bool Result { get; set; }
  }
}
