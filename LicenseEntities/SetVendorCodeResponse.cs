/*
 * Serializable Response returning a SetVendorCodeResult besides the inherited ErrorMessage.
 */
using System;

namespace LicenseEntities
{
  [Serializable]
  public class SetVendorCodeResponse : Response
  {
    public SetVendorCodeResult Result { get; set; }
  }
}
