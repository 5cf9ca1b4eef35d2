/*
 * Serializable Response returning a single string Result besides the inherited ErrorMessage.
 */
using System;

namespace LicenseEntities
{
  [Serializable]
  public class GetEULAResponse : Response
  {
    public string Result { get; set; }
  }
}
