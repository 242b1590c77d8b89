/*
 * Encrypts a string to Base64 text and decrypts it back, using Rijndael in CBC mode with a 32-byte
 * key derived from a passphrase and an initialization vector fixed in the class. Encrypt and
 * Decrypt share the same constants and key derivation, so one passphrase yields the same key on
 * both sides. Because the salt is null and the vector is fixed, the same text and passphrase
 * always give the same ciphertext, and LicenseModel relies on that when it re-encrypts to compare
 * signatures.
 */
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace LicenseLibrary
{
    public static class EncryptionCipher
    {
        // 16 bytes - must match on both sides
        private const string initVector = "Qc759dtf1135j7AE";

        // 256-bit key length
        private const int keysize = 256;

        public static string Encrypt(string plainText, string passPhrase)
        {
            byte[] initVectorBytes = Encoding.UTF8.GetBytes(initVector);
            byte[] plainTextBytes = Encoding.UTF8.GetBytes(plainText);

            // 256 / 8 = 32 key bytes, which selects AES-256 key strength.
            var keyStrengthInBytes = keysize / 8;
            // With a null salt, this derivation returns the same 32 bytes every time for a given
            // passphrase.
            byte[] keyBytes = new PasswordDeriveBytes(passPhrase, null).GetBytes(keyStrengthInBytes);

            // The default 128-bit block size matches the 16-byte vector, and the default PKCS7
            // padding is kept.
            var symmetricKey = new RijndaelManaged { Mode = CipherMode.CBC };

            var encryptor = symmetricKey.CreateEncryptor(keyBytes, initVectorBytes);

            var memoryStream = new MemoryStream();
            var cryptoStream = new CryptoStream(memoryStream, encryptor, CryptoStreamMode.Write);
            
            cryptoStream.Write(plainTextBytes, 0, plainTextBytes.Length);
            // This pads and writes the last block, so it must run before ToArray or the output
            // would be missing its final block.
            cryptoStream.FlushFinalBlock();

            byte[] cipherTextBytes = memoryStream.ToArray();

            memoryStream.Close();
            cryptoStream.Close();

            // Base64 lets the binary ciphertext be held and compared as an ordinary string.
            return System.Convert.ToBase64String(cipherTextBytes);
        }

        public static string Decrypt(string cipherText, string passPhrase)
        {
            byte[] initVectorBytes = Encoding.ASCII.GetBytes(initVector);
            // Input that is not valid Base64 throws a FormatException here.
            byte[] cipherTextBytes = System.Convert.FromBase64String(cipherText);

            var keyStrengthInBytes = keysize / 8;
            byte[] keyBytes = new PasswordDeriveBytes(passPhrase, null).GetBytes(keyStrengthInBytes);
            
            var symmetricKey = new RijndaelManaged { Mode = CipherMode.CBC };

            var decryptor = symmetricKey.CreateDecryptor(keyBytes, initVectorBytes);

            var memoryStream = new MemoryStream(cipherTextBytes);
            var cryptoStream = new CryptoStream(memoryStream, decryptor, CryptoStreamMode.Read);

            // Padded plaintext is never longer than its ciphertext, so this buffer is large
            // enough, and decryptedByteCount marks how much of it the decoding below uses.
            var plainTextBytes = new byte[cipherTextBytes.Length];
            var decryptedByteCount = cryptoStream.Read(plainTextBytes, 0, plainTextBytes.Length);
            memoryStream.Close();
            cryptoStream.Close();

            return Encoding.UTF8.GetString(plainTextBytes, 0, decryptedByteCount);
        }
    }
}
