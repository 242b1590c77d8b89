/*
 * Wraps an integration type and reads DisplayName and Id through to it on every access, so a null
 * type makes either property throw.
 */
using PriraTor.WebApps.Integrations.EIS;

namespace WelroMex.API.Administration.Integrations.Models
{
    public class ConnectorTypeModel
    {
        private readonly IIntegrationType _type;
        
        public ConnectorTypeModel(IIntegrationType type)
        {
            _type = type;
        }
        
        public string DisplayName => _type.DisplayName;

        public string Id => _type.Id;
    }
}
