using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace Dorrabex.EvneNo.Web.Domain.Helpers
{
    /// <summary>
    /// Licence decryption. The licence code is base64 text of AES-256-CBC (PKCS7 padding)
    /// cipher bytes; key and IV are derived from the given key with Rfc2898DeriveBytes.
    /// There is deliberately no Encrypt counterpart.
    /// </summary>
    public static class CryptoHelper
    {
        private static readonly byte[] Salt = Encoding.ASCII.GetBytes("Dorrabex.EvneNo.License");
        private const int Iterations = 1000;

        /// <summary>
        /// Returns the plain text of cipherText. Like any cipher it throws on bad input (null,
        /// not base64, wrong key or damaged data); callers catch that.
        /// </summary>
        public static string Decrypt(string cipherText, string key)
        {
            if (cipherText == null)
                throw new ArgumentNullException(nameof(cipherText));
            if (key == null)
                throw new ArgumentNullException(nameof(key));

            byte[] cipherBytes = Convert.FromBase64String(cipherText);

            using (Rfc2898DeriveBytes derive = new Rfc2898DeriveBytes(key, Salt, Iterations))
            using (Aes aes = Aes.Create())
            {
                aes.Mode = CipherMode.CBC;
                aes.Padding = PaddingMode.PKCS7;
                aes.Key = derive.GetBytes(32);
                aes.IV = derive.GetBytes(16);

                using (ICryptoTransform decryptor = aes.CreateDecryptor())
                using (MemoryStream input = new MemoryStream(cipherBytes))
                using (CryptoStream crypto = new CryptoStream(input, decryptor, CryptoStreamMode.Read))
                using (StreamReader reader = new StreamReader(crypto, Encoding.UTF8))
                {
                    return reader.ReadToEnd();
                }
            }
        }
    }
}
