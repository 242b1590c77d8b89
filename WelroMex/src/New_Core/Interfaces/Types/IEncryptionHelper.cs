/*
 * Encrypts and decrypts strings, returning text in both directions.
 */
namespace WelroMex.New_Core.Interfaces.Types
{
    public interface IEncryptionHelper
    {
        string Encrypt(string plainText);
        string Decrypt(string cipherText);
    }
}
