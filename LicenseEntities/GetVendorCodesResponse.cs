/*
 * Serializable Response returning the vendor codes as a list of strings.
 */
using System;
using System.Collections.Generic;

namespace LicenseEntities
{
  [Serializable]
  public class GetVendorCodesResponse : Response
  {
    public List<string> VendorCodes { get; set; }
  }
}
