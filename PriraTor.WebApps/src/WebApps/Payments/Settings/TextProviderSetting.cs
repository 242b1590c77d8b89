/*
 * A plain text setting kind that adds nothing to the base setting.
 */
namespace PriraTor.WebApps.Payments.Settings
{
    public class TextProviderSetting : ProviderSetting
    {
    }
}
