/*
 * Encrypts and decrypts text with AES in CBC mode. The key and the IV are the UTF-8 bytes of two
 * fixed strings. Encrypt returns Base64, and Decrypt expects that same Base64 back.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace Prinetro.FlashLed2.Servicetool.UI.Helpers
{
    /// <summary>
    /// AES encryption of the .gfl file content; the cipher text travels as Base64 text.
    /// </summary>
    public static class AesCryptoService
    {
        private static string _key = "AES_KEY_PLACEHOLDER_32_BYTES_LEN";
        private static string _iv = "AES_IV_PLACEHOLD";

        public static string Encrypt(string plainText)
        {
            using (Aes aes = CreateAes())
            {
                var plainBytes = Encoding.UTF8.GetBytes(plainText);
                // EncryptCbc pads with PKCS7 by default. The key and IV are the same on every
                // call, so equal plain texts always give equal cipher texts.
                return Convert.ToBase64String(aes.EncryptCbc(plainBytes, Encoding.UTF8.GetBytes(_iv)));
            }
        }

        public static string Decrypt(string cipherText)
        {
            using (Aes aes = CreateAes())
            {
                // A cipherText that is not Base64 makes FromBase64String throw before any
                // decryption happens.
                var plainBytes = aes.DecryptCbc(Convert.FromBase64String(cipherText), Encoding.UTF8.GetBytes(_iv));
                return Encoding.UTF8.GetString(plainBytes);
            }
        }

        private static Aes CreateAes()
        {
            var aes = Aes.Create();
            // The string must give 16, 24 or 32 UTF-8 bytes, which also sets the AES key size; any
            // other length makes this setter throw.
            aes.Key = Encoding.UTF8.GetBytes(_key);
            return aes;
        }
    }
}
