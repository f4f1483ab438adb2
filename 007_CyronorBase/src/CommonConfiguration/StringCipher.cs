/*
 * Encrypts and decrypts strings with AES, using the UTF-8 bytes of a key string as the key.
 * EncryptString writes the text through a CryptoStream, prefixes the random IV that Aes.Create
 * produced, and returns Base64. DecryptString reverses this by taking the first 16 bytes as the IV
 * and decrypting the rest. Both sides must use the same key string.
 */
using System.IO;

using System.Text;

using System.Security.Cryptography;

namespace Cyronor.Base.CommonConfiguration
{
    public static class StringCipher
    {
        public static string EncryptString(string text, string keyString)
        {
            // AES accepts only 16, 24 or 32 byte keys, so the UTF-8 length of keyString must be
            // one of these or creating the encryptor throws; 32 ASCII characters give a 256-bit
            // key.
            var key = System.Text.Encoding.UTF8.GetBytes(keyString);
            using (var aes = Aes.Create())
            {
                using (var encryptor = aes.CreateEncryptor(key, aes.IV))
                {
                    using (var ms = new MemoryStream())
                    {
                        // Writer and stream are both closed before ms.ToArray, so the final padded
                        // block is already in ms.
                        using (var cs = new CryptoStream(ms, encryptor, CryptoStreamMode.Write))
                        {
                            using (var sw = new StreamWriter(cs))
                                sw.Write(text);
                        }
                        var iv = aes.IV;

                        var cipherTextBytes = ms.ToArray();
                        // The layout is IV then ciphertext. With the default padding, 5 ASCII
                        // characters become one 16-byte block, so 16 IV bytes plus 16 give 32
                        // bytes before Base64.
                        var completeMessage = new byte[iv.Length + cipherTextBytes.Length];
                        System.Buffer.BlockCopy(iv, 0, completeMessage, 0, iv.Length);
                        System.Buffer.BlockCopy(cipherTextBytes, 0, completeMessage, iv.Length, cipherTextBytes.Length);

                        return System.Convert.ToBase64String(completeMessage);
                    }
                }
            }
        }

        public static string DecryptString(string cipherText, string keyString)
        {
            var fullCipher = System.Convert.FromBase64String(cipherText);
            // 16 is the AES block size and the IV length EncryptString writes. Input shorter than
            // 16 bytes gives a negative array length and throws.
            var iv = new byte[16];
            var cipher = new byte[fullCipher.Length - iv.Length];

            System.Buffer.BlockCopy(fullCipher, 0, iv, 0, iv.Length);
            System.Buffer.BlockCopy(fullCipher, iv.Length, cipher, 0, cipher.Length);
            var key = System.Text.Encoding.UTF8.GetBytes(keyString);

            using (var aes = Aes.Create())
            {
                // A wrong key or altered data typically fails with a CryptographicException when
                // the padding is removed.
                using (var decryptor = aes.CreateDecryptor(key, iv))
                {
                    string result;
                    using (var ms = new MemoryStream(cipher))
                    {
                        using (var cs = new CryptoStream(ms, decryptor, CryptoStreamMode.Read))
                        {
                            using (var sr = new StreamReader(cs))
                                result = sr.ReadToEnd();
                        }
                    }

                    return result;
                }
            }
        }
    }
}
