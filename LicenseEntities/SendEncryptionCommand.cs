/*
 * Serializable Command carrying two byte arrays, EncryptedIV and EncryptedKey, null unless set.
 */
using System;
using System.Security.Cryptography;

namespace LicenseEntities
{
  [Serializable]
  public class SendEncryptionCommand : Command
  {
    public byte[] EncryptedIV { get; set; }

    public byte[] EncryptedKey { get; set; }
  }
}
