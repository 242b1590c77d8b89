using System.Collections.Generic;

namespace PriraTor.WebApps.Payments.Charge
{
    /// <summary>
    /// What a capability is handed for one charge: the instance's connection settings and the
    /// page's capability settings by id, and the charge itself. The payment field's data is in
    /// ChargeContext.Metadata.cs.
    /// </summary>
    public partial class ChargeContext
    {
        public IReadOnlyDictionary<string, string[]> ConnectionSettings { get; set; }

        public IReadOnlyDictionary<string, string[]> CapabilitySettings { get; set; }

        public ChargeDetails Charge { get; set; }

        /// <summary>
        /// The first value of the setting, or null when it has none.
        /// </summary>
        public static string Value(IReadOnlyDictionary<string, string[]> settings, string id) =>
            settings != null && settings.TryGetValue(id, out var values) && values != null && values.Length > 0
                ? values[0]
                : null;
    }
}
