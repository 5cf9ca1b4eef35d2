/*
 * Serializable Response carrying an RSAParameters struct, so the property itself is never null.
 */
using System;
using System.Security.Cryptography;

namespace LicenseEntities
{
  [Serializable]
  public class GetPublicKeyResponse : Response
  {
    public RSAParameters ServerPublicKey { get; set; }
  }
}
