/*
 * A settable implementation of IIntegrationType: an integration kind's id, display name and its
 * browse, lookup, search and upload flags.
 */
using PriraTor.WebApps.Integrations.EIS;

namespace WelroMex.Models.Shared
{
    public class IntegrationType : IIntegrationType
    {
        public string Id { get; set; }

        public string DisplayName { get; set; }

        public bool Browsable { get; set; }

        public bool Lookupable { get; set; }

        public bool Searchable { get; set; }

        public bool Uploadable { get; set; }
    }
}
