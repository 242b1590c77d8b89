using System.Collections.Generic;

namespace PriraTor.WebApps.Payments.Settings
{
    /// <summary>
    /// A setting chosen from Options, keyed by the stored value with the text shown for it.
    /// </summary>
    public class SelectProviderSetting : ProviderSetting
    {
        public IDictionary<string, string> Options { get; set; } = new Dictionary<string, string>();
    }
}
