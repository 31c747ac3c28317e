/*
 * SHA-256 of a string's UTF-8 bytes as lowercase hex, the form of the server's pin_hash.
 */
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace ParentalControl.Helpers
{
    public static class HashGenerator
    {
        public static string GetHash(string text)
        {
            using (var sha256 = SHA256.Create())
            {
                return string.Concat(sha256.ComputeHash(Encoding.UTF8.GetBytes(text)).Select(b => b.ToString("x2")));
            }
        }
    }
}
