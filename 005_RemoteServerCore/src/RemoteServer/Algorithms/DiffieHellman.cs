/*
 * Runs a modular Diffie-Hellman exchange whose base is computed from characters of the device UUID
 * and whose private exponent is drawn once per process. GetConfigRequest sends the modulus, base
 * and public value as decimal strings, and GenerateKeys raises the server's part to the same
 * exponent, then uses the result as an AES key to decrypt four configuration values with the
 * device UUID as IV. A separate ECDH path shares static fields: SendEncrypted needs
 * ReceiverPublicKey and sets SenderPublicKey and _iv, InitConfiguration needs SenderPublicKey and
 * sets ReceiverPublicKey and _receiverKey, and Decrypt needs both.
 */
using RemoteServer.Core;
using RemoteServer.Core.Model;
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Numerics;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;

namespace RemoteServer.Algorithms
{
    public static class DiffieHellman
    {
        /// <summary>
        /// Static initializers run in textual order, so this generator exists before
        /// DevicePrivateKey is drawn from it.
        /// </summary>
        private static readonly RNGCryptoServiceProvider Random = new RNGCryptoServiceProvider();
        /// <summary>
        /// Drawn once when the type initializes, so every public value and shared secret in the
        /// process uses this exponent, a value in [0, 2^256].
        /// </summary>
        private static readonly BigInteger DevicePrivateKey = RandomInRangeFromZeroToPositive(Random, BigInteger.Pow(2, 256));
        // The modulus: the 2048-bit MODP group prime (RFC 3526, group 14).
        private static readonly BigInteger Modulus = BigInteger.Parse("0FFFFFFFFFFFFFFFFC90FDAA22168C234C4C6628B80DC1CD129024E088A67CC74020BBEA63B139B22514A08798E3404DDEF9519B3CD3A431B302B0A6DF25F14374FE1356D6D51C245E485B576625E7EC6F44C42E9A637ED6B0BFF5CB6F406B7EDEE386BFB5A899FA5AE9F24117C4B1FE649286651ECE45B3DC2007CB8A163BF0598DA48361C55D39A69163FA8FD24CF5F83655D23DCA3AD961C62F356208552BB9ED529077096966D670C354E4ABC9804F1746C08CA18217C32905E462E36CE3BE39E772C180E86039B2783A2EC07A28FB5C55DF06F4C52C9DE2BCBF6955817183995497CEA956AE515D2261898FA051015728E5A8AACAA68FFFFFFFFFFFFFFFF", NumberStyles.HexNumber);

        /// <summary>
        /// ECDH public key blob written by SendEncrypted and imported by InitConfiguration.
        /// </summary>
        public static byte[] SenderPublicKey;
        /// <summary>
        /// Written by InitConfiguration and imported by SendEncrypted.
        /// </summary>
        public static byte[] ReceiverPublicKey;
        /// <summary>
        /// AES key derived in InitConfiguration and used by Decrypt.
        /// </summary>
        private static byte[] _receiverKey;
        /// <summary>
        /// IV of the last Encrypt call, which Decrypt reuses.
        /// </summary>
        private static byte[] _iv;
        private static byte[] _encryptedMessage;

        /// <summary>
        /// Draws the same number of bytes as max, clears the top byte's bits above max's highest
        /// set bit, and redraws while the value exceeds max. For a positive max the top byte is
        /// below 0x80, so the sign bit stays clear and results are non-negative.
        /// </summary>
        private static BigInteger RandomInRangeFromZeroToPositive(RandomNumberGenerator rng, BigInteger max)
        {
            const int bitsPerByte = 8;
            var bytes = max.ToByteArray();

            byte mask = 0x00;
            var maximumByte = bytes[bytes.Length - 1];

            for (var value = bitsPerByte - 1; value >= 0; --value)
            {
                if ((maximumByte & (1 << value)) == 0)
                {
                    continue;
                }

                // Example: 2^256 gives a top byte of 0x01, bit 0 set, shift 7, mask 0x01; a top
                // byte of 0x35 gives shift 2 and mask 0x3F.
                var shift = bitsPerByte - 1 - value;
                mask = (byte)(0xFF >> shift);
                break;
            }

            BigInteger random;

            do
            {
                // The buffer is overwritten in place, so its length stays that of max.
                rng.GetBytes(bytes);
                bytes[bytes.Length - 1] &= mask;
                random = new BigInteger(bytes);
            } while (random > max);

            return random;
        }

        /// <summary>
        /// Sums c1*c2 + c8*c3 + c4*c7*c5 + c6*c9 over the low bytes of the first nine characters.
        /// Example: nine '0' characters (48) give 3*2304 + 110592 = 117504; missing positions count
        /// as 0.
        /// </summary>
        public static BigInteger GetDeviceUuidKey(string deviceUuid)
        {
            var firstPart = BigInteger.Multiply(Ascii(deviceUuid, 1), Ascii(deviceUuid, 2));
            var secondPart = BigInteger.Multiply(Ascii(deviceUuid, 8), Ascii(deviceUuid, 3));
            var thirdPart =
                BigInteger.Multiply(Ascii(deviceUuid, 4),
                    BigInteger.Multiply(Ascii(deviceUuid, 7), Ascii(deviceUuid, 5)));
            var fourthPart = BigInteger.Multiply(Ascii(deviceUuid, 6), Ascii(deviceUuid, 9));
            return BigInteger.Add(BigInteger.Add(BigInteger.Add(firstPart, secondPart), thirdPart), fourthPart);
        }

        /// <summary>
        /// Index is 1-based; an index past the end or a null string is caught and yields 0.
        /// </summary>
        private static int Ascii(string deviceUuid, int index)
        {
            try
            {
                return (byte)deviceUuid[index - 1];
            }
            catch
            {
                return 0;
            }
        }

        public static ConfigRequest GetConfigRequest(string deviceUuid)
        {
            var deviceUuidKey = GetDeviceUuidKey(deviceUuid);
            return new ConfigRequest(Modulus.ToString(), deviceUuidKey.ToString(),
                GeneratePrivatePublicPart(deviceUuidKey).ToString());
        }

        /// <summary>
        /// Public value: base^exponent mod Modulus.
        /// </summary>
        private static BigInteger GeneratePrivatePublicPart(BigInteger deviceUuidKey) =>
            BigInteger.ModPow(deviceUuidKey, DevicePrivateKey, Modulus);

        /// <summary>
        /// Shared secret: the server's public part raised to the same private exponent.
        /// </summary>
        private static BigInteger GenerateKeyFull(BigInteger keyPartServer) => 
            BigInteger.ModPow(keyPartServer, DevicePrivateKey, Modulus);

        public static async Task<SystemKeys> GenerateKeys(ConfigKeys configKeys, string deviceUuid)
        {
            if(configKeys == null)
                return null;

            // DecryptAes keeps only the first 16 characters, so the key is the 8-character prefix
            // plus the secret's leading 8 decimal digits.
            var newKey = "GalraVia" + GenerateKeyFull(BigInteger.Parse(configKeys.key_part_server)) + "Config";
            var apiKey = string.Empty;
            var apiSecret = string.Empty;
            var encryptIv = string.Empty;
            var encryptKey = string.Empty;

            // The closure writes captured locals, which are read only after the await completes.
            await Task.Run(() =>
            {
                apiKey = DecryptAndFormatKeys(newKey, deviceUuid, configKeys.api_key);
                apiSecret = DecryptAndFormatKeys(newKey, deviceUuid, configKeys.api_secret);
                encryptIv = DecryptAndFormatKeys(newKey, deviceUuid, configKeys.encrypt_iv);
                encryptKey = DecryptAndFormatKeys(newKey, deviceUuid, configKeys.encrypt_key);
            });
            
            return new SystemKeys(apiKey, apiSecret, encryptKey , encryptIv );
        }

        /// <summary>
        /// Returns the text between the first two double quotes, e.g. "abc" padded with trailing
        /// bytes gives abc; fewer than two quotes makes Substring throw
        /// ArgumentOutOfRangeException.
        /// </summary>
        private static string DecryptAndFormatKeys(string key, string deviceUuid, string encrypt)
        {
            var decrypted = DecryptAes(key, deviceUuid, encrypt);
            int start = decrypted.IndexOf("\"", StringComparison.Ordinal);
            int end = decrypted.IndexOf("\"", start + 1, StringComparison.Ordinal);
            return decrypted.Substring(start + 1, end - start - 1);
        }

        public static string DecryptPin(string key,string token, string encrypted)
        {
                // Keeps only digit characters, dropping anything else left in the decrypted text.
                return new string(DecryptAes(key,token, encrypted).Where(char.IsDigit).ToArray());
        }
        
        /// <summary>
        /// Uses the first 16 characters of key and iv, which for ASCII encode to 16-byte AES-128
        /// values. With PaddingMode.None the ciphertext must be a whole number of blocks and any
        /// trailing filler stays in the returned text.
        /// </summary>
        public static string DecryptAes(string key, string iv, string text)
        {
            using var aes = new AesCryptoServiceProvider();
            aes.IV = Encoding.UTF8.GetBytes(iv.Take(16).ToArray());
            aes.Key = Encoding.UTF8.GetBytes(key.Take(16).ToArray());
            aes.Mode = CipherMode.CBC;
            aes.Padding = PaddingMode.None;
            var encryptedBytes = Convert.FromBase64String(text);

            using (var decryptor = aes.CreateDecryptor())
            {

                var decrypted = decryptor.TransformFinalBlock(encryptedBytes, 0, encryptedBytes.Length);
                return Encoding.UTF8.GetString(decrypted);
            }
        }

        /// <summary>
        /// A new IV is generated per call and returned through iv; the key from ECDH hashing with
        /// SHA-256 is 32 bytes. The return value is the same array as encryptedMessage.
        /// </summary>
        private static byte[] Encrypt(byte[] key, string secretMessage, out byte[] encryptedMessage, out byte[] iv)
        {
            using (Aes aesAlg = new AesCryptoServiceProvider())
            {
                aesAlg.Key = key;

                iv = aesAlg.IV;

                using (MemoryStream msEncrypt = new MemoryStream())
                {
                    using (var csEncrypt = new CryptoStream(msEncrypt, aesAlg.CreateEncryptor(), CryptoStreamMode.Write))
                    {
                        var toEncryptArray = Encoding.UTF8.GetBytes(secretMessage);

                        csEncrypt.Write(toEncryptArray, 0, toEncryptArray.Length);

                        // Closing writes the final padded block, so ToArray afterwards holds the
                        // full ciphertext.
                        csEncrypt.Close();

                        encryptedMessage = msEncrypt.ToArray();
                        return encryptedMessage;
                    }
                   
                }
            }
        }

        /// <summary>
        /// Depends on _receiverKey from InitConfiguration and _iv from an earlier SendEncrypted.
        /// </summary>
        public static string Decrypt(byte[] encryptedMessage)
        {

            using (Aes aesAlg = new AesCryptoServiceProvider())
            {
                aesAlg.Key = _receiverKey;
                aesAlg.IV = _iv;

                using (MemoryStream msDecrypt = new MemoryStream())
                {
                    using (CryptoStream csDecrypt = new CryptoStream(msDecrypt, aesAlg.CreateDecryptor(), CryptoStreamMode.Write))
                    {
                        csDecrypt.Write(encryptedMessage, 0, encryptedMessage.Length);
                        // Closing flushes the last block and strips padding before the plaintext
                        // is read.
                        csDecrypt.Close();
                        return Encoding.UTF8.GetString(msDecrypt.ToArray());
                    }
                  
                }
            }
        }


        public static void InitConfiguration()
        {
            using (var elDiffieHellman = new ECDiffieHellmanCng())
            {
                // Same derivation settings as SendEncrypted, so both sides derive identical key
                // material.
                elDiffieHellman.KeyDerivationFunction = ECDiffieHellmanKeyDerivationFunction.Hash;
                elDiffieHellman.HashAlgorithm = CngAlgorithm.Sha256;
                ReceiverPublicKey = elDiffieHellman.PublicKey.ToByteArray();
                _receiverKey = elDiffieHellman.DeriveKeyMaterial(CngKey.Import(SenderPublicKey, CngKeyBlobFormat.EccPublicBlob));
            }
        }

        public static byte[] SendEncrypted(string message)
        {
            // A fresh key pair per call replaces SenderPublicKey, so the receiver must derive
            // again afterwards.
            using (var elDiffieHellman = new ECDiffieHellmanCng())
            {
                elDiffieHellman.KeyDerivationFunction = ECDiffieHellmanKeyDerivationFunction.Hash;
                elDiffieHellman.HashAlgorithm = CngAlgorithm.Sha256;
                SenderPublicKey = elDiffieHellman.PublicKey.ToByteArray();
                var key = CngKey.Import(ReceiverPublicKey, CngKeyBlobFormat.EccPublicBlob);

                return Encrypt(elDiffieHellman.DeriveKeyMaterial(key), message, out _encryptedMessage, out _iv);
            }
        }
    }
}
