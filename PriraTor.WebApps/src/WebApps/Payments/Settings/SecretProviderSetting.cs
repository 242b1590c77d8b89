namespace PriraTor.WebApps.Payments.Settings
{
    /// <summary>
    /// A setting whose value is kept but never shown again, such as a password.
    /// </summary>
    public class SecretProviderSetting : ProviderSetting
    {
    }
}
