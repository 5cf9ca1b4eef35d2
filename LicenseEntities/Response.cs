/*
 * Serializable base for every reply type here; ErrorMessage is its only field.
 */
using System;

namespace LicenseEntities
{
  [Serializable]
  public class Response
  {
    public string ErrorMessage { get; set; }
  }
}
