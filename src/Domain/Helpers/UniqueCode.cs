using System.Security.Cryptography;
using System.Text;

namespace Dorrabex.EvneNo.Web.Domain.Helpers
{
    public static class UniqueCode
    {
        private const string Characters = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789";
        private const int Length = 8;

        /// <summary>
        /// Random 8-character alphanumeric key (used as a customer password). Bytes that would
        /// bias the choice are thrown away, so every character is equally likely.
        /// </summary>
        public static string GetUniqueKey()
        {
            // 248 is the largest multiple of 62 not above 256.
            int limit = 256 - (256 % Characters.Length);
            StringBuilder result = new StringBuilder(Length);
            byte[] buffer = new byte[1];
            using (RNGCryptoServiceProvider rng = new RNGCryptoServiceProvider())
            {
                while (result.Length < Length)
                {
                    rng.GetBytes(buffer);
                    if (buffer[0] >= limit)
                        continue;
                    result.Append(Characters[buffer[0] % Characters.Length]);
                }
            }
            return result.ToString();
        }
    }
}
