using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace PluginUtilities {
    public static class Encryption {
        /// <summary>
        /// The hex text of the MD5 hash of a file (as in the hash field of the server's filelist.txt).
        /// </summary>
        public static string ComputeMD5(string filePath) {
            using (MD5 md5 = MD5.Create())
            using (FileStream stream = File.OpenRead(filePath)) {
                return ToHex(md5.ComputeHash(stream));
            }
        }

        /// <summary>
        /// AES-encrypts a text with a key derived from the key text; returns the IV and the cipher text as Base64.
        /// </summary>
        public static string EncryptString(string plainText, string key) {
            using (Aes aes = CreateAes(key)) {
                // A new random IV for every call; it is written before the cipher text so
                // DecryptString can read it back.
                aes.GenerateIV();
                byte[] plain = Encoding.UTF8.GetBytes(plainText);
                byte[] cipher = aes.CreateEncryptor().TransformFinalBlock(plain, 0, plain.Length);
                // Layout: 16-byte IV, then the cipher text; e.g. a 5-byte text pads to 16 bytes,
                // giving 32 bytes or 44 Base64 characters.
                byte[] result = new byte[aes.IV.Length + cipher.Length];
                Buffer.BlockCopy(aes.IV, 0, result, 0, aes.IV.Length);
                Buffer.BlockCopy(cipher, 0, result, aes.IV.Length, cipher.Length);
                return Convert.ToBase64String(result);
            }
        }

        /// <summary>
        /// The plain text of what <see cref="EncryptString"/> made with the same key text.
        /// </summary>
        public static string DecryptString(string cipherText, string key) {
            byte[] data = Convert.FromBase64String(cipherText);
            using (Aes aes = CreateAes(key)) {
                // BlockSize is 128 bits, so the first 16 bytes are the IV; this must match the
                // layout EncryptString writes.
                byte[] iv = new byte[aes.BlockSize / 8];
                Buffer.BlockCopy(data, 0, iv, 0, iv.Length);
                aes.IV = iv;
                byte[] plain = aes.CreateDecryptor().TransformFinalBlock(data, iv.Length, data.Length - iv.Length);
                return Encoding.UTF8.GetString(plain);
            }
        }

        internal static string ToHex(byte[] bytes) {
            StringBuilder sb = new(bytes.Length * 2);
            foreach (byte b in bytes) {
                // "x2" writes two lower-case digits per byte, so an MD5 hash becomes 32
                // characters.
                sb.Append(b.ToString("x2"));
            }
            return sb.ToString();
        }

        private static Aes CreateAes(string key) {
            Aes aes = Aes.Create();
            using (SHA256 sha = SHA256.Create()) {
                // SHA-256 of the key text always gives 32 bytes, so the cipher is AES-256 whatever
                // the key text's length.
                aes.Key = sha.ComputeHash(Encoding.UTF8.GetBytes(key));
            }
            return aes;
        }
    }
}
