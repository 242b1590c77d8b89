namespace PriraTor.WebApps.Encryption
{
    /// <summary>
    /// Reversible encryption of the secrets kept in the settings (admin, local user and binding
    /// passwords): Decrypt(Encrypt(x)) returns x.
    /// </summary>
    public interface IEncryptionHelper
    {
        string Encrypt(string plainText);

        string Decrypt(string cipherText);
    }
}
