using System.IO;
using System.Security.Cryptography;
using System.Text;
using PriraTor.WebApps.Encryption;

namespace WelroMex.New_Core.Types
{
    /// <summary>
    /// Encrypt and Decrypt only round-trip while both use the same passphrase, IV, key size and CBC
    /// mode. The key and IV never vary, so equal input always gives equal output.
    /// </summary>
    public class LegacyEncryptionHelper : IEncryptionHelper
    {
        // Initialization vector for the cipher. It must be 16 bytes long and should contain no unicode characters.
        private const string InitVector = "IV_PLACEHOLDER16";

        // This constant is used to determine the keysize of the encryption algorithm.
        private const int Keysize = 256;

        public string Encrypt(string plainText)
        {


            // Convert strings into byte arrays 
            byte[] initVectorBytes = Encoding.UTF8.GetBytes(InitVector);
            // A null plainText throws here. Decrypt, by contrast, returns null or empty input
            // unchanged.
            byte[] plainTextBytes = Encoding.UTF8.GetBytes(plainText);

            // Convert our string passphrase into a password (byte array)
            PasswordDeriveBytes derivedBytes = new PasswordDeriveBytes("PASSPHRASE_PLACEHOLDER", null);
            // 256 / 8 = 32 key bytes. With a null salt the derived key is the same on every call,
            // which Decrypt relies on.
            byte[] keyBytes = derivedBytes.GetBytes(Keysize / 8);

            // Create our AES object
            RijndaelManaged symmetricKey = new RijndaelManaged {Mode = CipherMode.CBC};

            // Create our actual encryptor/cipher
            ICryptoTransform encryptor = symmetricKey.CreateEncryptor(keyBytes, initVectorBytes);

            // Create a memoryStream to hold the bytes
            MemoryStream memoryStream = new MemoryStream();

            // Create an actual cryptoStream for writing operations
            CryptoStream cryptoStream = new CryptoStream(memoryStream, encryptor, CryptoStreamMode.Write);

            // Run the plain text through the crypto process and store it in the memory stream
            cryptoStream.Write(plainTextBytes, 0, plainTextBytes.Length);
            // Writes the final padded block. Without it ToArray would miss the last block. Output
            // is whole 16-byte blocks: 5 input bytes give 16 bytes (24 Base64 chars), 16 give 32.
            cryptoStream.FlushFinalBlock();

            // Convert our encrypted data into a byte array.
            byte[] cipherTextBytes = memoryStream.ToArray();

            // Close everthing up.
            memoryStream.Close();
            cryptoStream.Close();

            // Return our cipher text as a base64 string
            return System.Convert.ToBase64String(cipherTextBytes);
        }

        public string Decrypt(string cipherText)
        {
            // Null and empty are passed through as is, without decryption.
            if (string.IsNullOrEmpty(cipherText))
            {
                return cipherText;
            }

            // Convert strings into byte arrays
            byte[] initVectorBytes = Encoding.ASCII.GetBytes(InitVector);
            // Invalid Base64 throws FormatException. The IV is read as ASCII here and as UTF-8 in
            // Encrypt. Both give the same bytes only while InitVector stays ASCII. The plain text
            // buffer takes the ciphertext length, which padding never makes shorter than the plain
            // text.
            byte[] cipherTextBytes = System.Convert.FromBase64String(cipherText);

            // Convert our passphrase into a password
            PasswordDeriveBytes derivedBytes = new PasswordDeriveBytes("PASSPHRASE_PLACEHOLDER", null);
            byte[] keyBytes = derivedBytes.GetBytes(Keysize / 8);

            // Create our AES object
            RijndaelManaged symmetricKey = new RijndaelManaged {Mode = CipherMode.CBC};

            // Create our actual decryptor/cipher
            ICryptoTransform decryptor = symmetricKey.CreateDecryptor(keyBytes, initVectorBytes);

            // Create a memoryStream to hold the bytes
            MemoryStream memoryStream = new MemoryStream(cipherTextBytes);

            // Create an actual cryptoStream for reading operations
            CryptoStream cryptoStream = new CryptoStream(memoryStream, decryptor, CryptoStreamMode.Read);

            // Create an array to hold our plain text bytes
            byte[] plainTextBytes = new byte[cipherTextBytes.Length];

            // Run the encrypted data through the crypto process and store it in the plain text buffer
            int decryptedByteCount = cryptoStream.Read(plainTextBytes, 0, plainTextBytes.Length);

            // Close everthing up.
            memoryStream.Close();
            cryptoStream.Close();

            // Convert our plain text bytes into a string.
            return Encoding.UTF8.GetString(plainTextBytes, 0, decryptedByteCount);
        }
    }
}
