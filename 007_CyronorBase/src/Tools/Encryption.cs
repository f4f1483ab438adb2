/*
 * Encrypts and decrypts strings with a password. The text is taken as UTF-16 bytes. A 32-byte key
 * and a 16-byte IV are derived from the password with PasswordDeriveBytes and a fixed salt.
 * Rijndael transforms the bytes, and ciphertext is passed around as Base64. Both public methods
 * must derive key material the same way, so they share the salt and draw the key before the IV.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace Cyronor.Base.Tools
{
    public static  class Encryption
    {
        private static byte[] EncryptString(byte[] clearText, byte[] Key, byte[] IV)
        {
            if (clearText == null)
                throw new ArgumentNullException(nameof(clearText));
            using (MemoryStream ms = new MemoryStream())
            {
                // Rijndael.Create defaults to CBC mode with PKCS7 padding and a 128-bit block; the
                // 32-byte key selects 256-bit keys.
                Rijndael alg = Rijndael.Create();
                alg.Key = Key ?? throw new ArgumentNullException(nameof(Key));
                alg.IV = IV ?? throw new ArgumentNullException(nameof(IV));
                using (var cs = new CryptoStream(ms, alg.CreateEncryptor(), CryptoStreamMode.Write))
                {
                    cs.Write(clearText, 0, clearText.Length);
                    // Closing the CryptoStream writes the final padded block; ms.ToArray is read
                    // only after that.
                    cs.Close();
                }

                return ms.ToArray();
            }
        }

        public static string EncryptString(string clearText, string Password)
        {
            if (clearText == null)
                throw new ArgumentNullException(nameof(clearText));
            if (Password==null)
                throw new ArgumentNullException(nameof(Password));
            byte[] clearBytes = Encoding.Unicode.GetBytes(clearText);
            PasswordDeriveBytes pdb = new PasswordDeriveBytes(Password, new byte[] { 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 });
            // Both GetBytes calls continue one derived stream, so the key comes first and the IV
            // second; swapping the order changes both values and breaks decryption of existing
            // ciphertext.
            return Convert.ToBase64String(EncryptString(clearBytes, pdb.GetBytes(32), pdb.GetBytes(16)));
        }


        static byte[] DecryptString(byte[] cipherData, byte[] Key, byte[] IV)
        {
            if (cipherData == null)
                throw new ArgumentNullException(nameof(cipherData));

            using (MemoryStream ms = new MemoryStream())
            {
                Rijndael alg = Rijndael.Create();

                alg.Key = Key ?? throw new ArgumentNullException(nameof(Key));
                alg.IV = IV ?? throw new ArgumentNullException(nameof(IV));
                using (CryptoStream cs = new CryptoStream(ms, alg.CreateDecryptor(), CryptoStreamMode.Write))
                {
                    cs.Write(cipherData, 0, cipherData.Length);
                    // A wrong password or corrupted data usually shows up here, as a
                    // CryptographicException for bad padding raised on close.
                    cs.Close();
                }

                return ms.ToArray();
            }
        }
        public static string DecryptString(string cipherText, string Password)
        {
            if (cipherText == null)
                throw new ArgumentNullException(nameof(cipherText));
            if (Password==null)
                throw new ArgumentNullException(nameof(Password));
            // Throws FormatException when the text is not valid Base64.
            byte[] cipherBytes = Convert.FromBase64String(cipherText);
            PasswordDeriveBytes pdb = new PasswordDeriveBytes(Password, new byte[] { 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 });
            byte[] decryptedData = DecryptString(cipherBytes, pdb.GetBytes(32), pdb.GetBytes(16));
            // Must use the same UTF-16 encoding as EncryptString, or the text comes back garbled.
            return Encoding.Unicode.GetString(decryptedData);
        }
    }
}
