/*
 * Result for a ConnectorLookupField, holding a single string value that only this assembly can
 * set.
 */
using WelroMex.Models.Settings.Fields;

namespace WelroMex.New_Business.Forms.Fields.Results
{
    public sealed class ConnectorLookupFieldResult : BaseFieldResult<ConnectorLookupField>
    {
        public ConnectorLookupFieldResult(ConnectorLookupField field)
            : base(field)
        {
        }

        public string Value { get; internal set; }
    }
}
