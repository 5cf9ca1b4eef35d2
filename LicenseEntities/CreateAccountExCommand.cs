/*
 * Serializable Command whose five string fields match CreateAccountCommand exactly; only the type
 * name differs.
 */
using System;

namespace LicenseEntities
{
  [Serializable]
  public class CreateAccountExCommand : Command
  {
    public string EmailAddress { get; set; }

    public string Name { get; set; }

    public string Password { get; set; }

    public string Company { get; set; }

    public string VendorCode { get; set; }
  }
}
