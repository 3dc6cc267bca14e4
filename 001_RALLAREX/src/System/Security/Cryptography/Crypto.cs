/*
 * Encrypts text with Rijndael and returns Base64. The key and IV are both derived from the
 * password and a fixed salt through Rfc2898DeriveBytes, so the same text and password always
 * produce the same Base64 string, and Decrypt reverses it exactly.
 */
using System.IO;
using System.Text;

namespace System.Security.Cryptography
{
    internal static class Crypto
    {
        /// <summary>
        /// Part of the key derivation, so changing it changes every derived key and IV.
        /// </summary>
        private static readonly byte[] salt = Encoding.ASCII.GetBytes("<crypto-salt-placeholder>");

        internal static string Encrypt(string textToEncrypt, string encryptionPassword)
        {
            var algorithm = GetAlgorithm(encryptionPassword);
            // Null or empty input returns an empty string without encrypting, so Decrypt of an
            // empty string also gives an empty string.
            if (string.IsNullOrEmpty(textToEncrypt))
            {
                return "";
            }

            byte[] encryptedBytes;
            // With RijndaelManaged defaults (256-bit key, 128-bit block), the key is 32 bytes and
            // the IV is 16.
            using (var encryptor = algorithm.CreateEncryptor(algorithm.Key, algorithm.IV))
            {
                encryptedBytes = InMemoryCrypt(Encoding.UTF8.GetBytes(textToEncrypt), encryptor);
            }
            return Convert.ToBase64String(encryptedBytes);
        }

        internal static string Decrypt(string encryptedText, string encryptionPassword)
        {
            var algorithm = GetAlgorithm(encryptionPassword);
            if (string.IsNullOrEmpty(encryptedText))
            {
                return "";
            }

            byte[] decryptedBytes;
            using (var decryptor = algorithm.CreateDecryptor(algorithm.Key, algorithm.IV))
            {
                // Input that is not Base64 throws a FormatException. Text made with another key
                // normally fails when the padding is removed.
                decryptedBytes = InMemoryCrypt(Convert.FromBase64String(encryptedText), decryptor);
            }
            return Encoding.UTF8.GetString(decryptedBytes);
        }

        private static byte[] InMemoryCrypt(byte[] data, ICryptoTransform transform)
        {
            var memory = new MemoryStream();
            // Disposing the CryptoStream writes the final padded block into memory, so memory must
            // be read only after this using block ends. ToArray still works once the MemoryStream
            // is closed.
            using (Stream cryptoStream = new CryptoStream(memory, transform, CryptoStreamMode.Write))
            {
                cryptoStream.Write(data, 0, data.Length);
            }
            return memory.ToArray();
        }

        private static RijndaelManaged GetAlgorithm(string encryptionPassword)
        {
            // GetBytes continues one derived byte stream, so the key takes the first 32 bytes and
            // the IV the next 16. Swapping the two calls would change both.
            var keyGenerator = new Rfc2898DeriveBytes(encryptionPassword, salt);
            var algorithm = new RijndaelManaged();
            var keyLength = algorithm.KeySize / 8;
            var ivLength = algorithm.BlockSize / 8;
            algorithm.Key = keyGenerator.GetBytes(keyLength);
            algorithm.IV = keyGenerator.GetBytes(ivLength);
            return algorithm;
        }
    }
}
