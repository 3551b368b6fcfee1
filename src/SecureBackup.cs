/*
 * Encrypts and decrypts strings with AES in CBC mode, using a key parsed from a hex constant.
 * Encrypt draws a fresh random IV on each call and returns Base64 of the IV followed by the
 * ciphertext. Decrypt splits that same layout back apart, so the two methods must keep the 16-byte
 * IV prefix and the CBC/PKCS7 settings in step.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace MoneroCustomWallet
{
    public static class SecureBackup
    {
        // Секретный AES-ключ (32 байта / 256 бит) в шестнадцатеричном формате.
        private const string EncryptionKeyHex = "0000000000000000000000000000000000000000000000000000000000000000";

        public static string Encrypt(string plainText)
        {
            byte[] key = Convert.FromHexString(EncryptionKeyHex);
            using (Aes aes = Aes.Create())
            {
                aes.Key = key;
                // A new IV per call means encrypting the same text twice gives different output.
                aes.GenerateIV();
                aes.Mode = CipherMode.CBC;
                aes.Padding = PaddingMode.PKCS7;

                using (ICryptoTransform encryptor = aes.CreateEncryptor())
                {
                    byte[] plainBytes = Encoding.UTF8.GetBytes(plainText);
                    // PKCS7 pads to whole 16-byte blocks, so a 5-byte UTF-8 text becomes 16 cipher
                    // bytes, 32 combined bytes and 44 Base64 characters.
                    byte[] cipherBytes = encryptor.TransformFinalBlock(plainBytes, 0, plainBytes.Length);

                    byte[] combined = new byte[aes.IV.Length + cipherBytes.Length];
                    Buffer.BlockCopy(aes.IV, 0, combined, 0, aes.IV.Length);
                    Buffer.BlockCopy(cipherBytes, 0, combined, aes.IV.Length, cipherBytes.Length);

                    return Convert.ToBase64String(combined);
                }
            }
        }

        public static string Decrypt(string cipherBase64)
        {
            byte[] key = Convert.FromHexString(EncryptionKeyHex);
            byte[] combined = Convert.FromBase64String(cipherBase64);

            // 16 bytes is the AES block size and therefore the IV length that Encrypt writes in
            // front of the ciphertext.
            byte[] iv = new byte[16];
            byte[] cipherBytes = new byte[combined.Length - 16];

            Buffer.BlockCopy(combined, 0, iv, 0, 16);
            Buffer.BlockCopy(combined, 16, cipherBytes, 0, cipherBytes.Length);

            using (Aes aes = Aes.Create())
            {
                aes.Key = key;
                // The IV must be the one Encrypt stored, since CBC uses it to recover the first
                // plaintext block.
                aes.IV = iv;
                aes.Mode = CipherMode.CBC;
                aes.Padding = PaddingMode.PKCS7;

                using (ICryptoTransform decryptor = aes.CreateDecryptor())
                {
                    byte[] plainBytes = decryptor.TransformFinalBlock(cipherBytes, 0, cipherBytes.Length);
                    return Encoding.UTF8.GetString(plainBytes);
                }
            }
        }
    }
}
