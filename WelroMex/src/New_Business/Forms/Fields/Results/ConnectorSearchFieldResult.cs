/*
 * Result for a ConnectorSearchField, holding the chosen value and its display name, both settable
 * only within this assembly.
 */
using WelroMex.Models.Settings.Fields;

namespace WelroMex.New_Business.Forms.Fields.Results
{
    public sealed class ConnectorSearchFieldResult : BaseFieldResult<ConnectorSearchField>
    {
        public ConnectorSearchFieldResult(ConnectorSearchField field)
            : base(field)
        {
        }

        public string Value { get; internal set; }
        public string DisplayName { get; internal set; }
    }
}
