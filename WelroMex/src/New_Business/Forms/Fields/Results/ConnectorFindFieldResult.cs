/*
 * Result for a field backed by an IntegrationFindFieldProxy, holding the chosen value and its
 * display name, both settable only within this assembly.
 */
using WelroMex.Controllers;

namespace WelroMex.New_Business.Forms.Fields.Results
{
    public sealed class ConnectorFindFieldResult : BaseFieldResult<IntegrationFindFieldProxy>
    {
        public ConnectorFindFieldResult(IntegrationFindFieldProxy field)
            : base(field)
        {
        }
        
        public string Value { get; internal set; }
        public string DisplayName { get; internal set; }
    }
}
