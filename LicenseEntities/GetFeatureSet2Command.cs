/*
 * Serializable Command whose single payload is a UserEmailOrVendorCode string.
 */
using System;
using System.Runtime.Serialization.Formatters.Binary;

namespace LicenseEntities
{
  [Serializable]
  public class GetFeatureSet2Command : Command
  {
    public string UserEmailOrVendorCode { get; set; }
  }
}
