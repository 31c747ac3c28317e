/*
 * AES (CBC) of chat messages and conversation keys with the given key and IV. Encryption pads
 * with zeros; decryption removes no padding (the texts come from other senders too), and only the
 * zero padding is cut off here: callers trim or replace any other padding they meet.
 */
using System.Security.Cryptography;
using System.Text;

namespace ParentalControl.Helpers
{
    public static class MessageEncryptionHelper
    {
        public static byte[] EncryptStringToBytesAes(string plainText, byte[] key, byte[] iv)
        {
            using (var aes = CreateAes(key, iv, PaddingMode.Zeros))
            using (var encryptor = aes.CreateEncryptor())
            {
                var bytes = Encoding.UTF8.GetBytes(plainText);
                return encryptor.TransformFinalBlock(bytes, 0, bytes.Length);
            }
        }

        public static string DecryptStringFromBytesAes(byte[] cipherText, byte[] key, byte[] iv)
        {
            using (var aes = CreateAes(key, iv, PaddingMode.None))
            using (var decryptor = aes.CreateDecryptor())
            {
                return Encoding.UTF8.GetString(decryptor.TransformFinalBlock(cipherText, 0, cipherText.Length)).TrimEnd('\0');
            }
        }

        private static Aes CreateAes(byte[] key, byte[] iv, PaddingMode padding)
        {
            var aes = Aes.Create();
            aes.Mode = CipherMode.CBC;
            aes.Padding = padding;
            aes.Key = key;
            aes.IV = iv;
            return aes;
        }
    }
}
