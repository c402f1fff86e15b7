using System;
using System.Security.Cryptography;
using System.Text;

namespace Dorrabex.EvneNo.Web.Domain.Helpers
{
    public static class UserHelper
    {
        /// <summary>
        /// Unsalted, deterministic hash: SHA-256 of the UTF-8 password as 64 lowercase hex
        /// characters. Callers compare stored hashes, so the same password must always give the
        /// same text.
        /// </summary>
        public static string HashPassword(string password)
        {
            if (password == null)
                throw new ArgumentNullException(nameof(password));

            using (SHA256 sha = SHA256.Create())
            {
                byte[] hash = sha.ComputeHash(Encoding.UTF8.GetBytes(password));
                StringBuilder builder = new StringBuilder(hash.Length * 2);
                foreach (byte b in hash)
                {
                    builder.Append(b.ToString("x2"));
                }
                return builder.ToString();
            }
        }
    }
}
