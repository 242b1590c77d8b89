using WelroMex.Integrations;

namespace WelroMex.Controllers
{
    /// <summary>
    ///     Represents a <see cref="IIntegrationType"/> in web-application form
    /// </summary>
    public class ConnectorTypeModel
    {
        private readonly IIntegrationType _type;

        /// <summary>
        /// Nothing is copied; DisplayName and Id read the wrapped type on every access.
        /// </summary>
        public ConnectorTypeModel(IIntegrationType type)
        {
            _type = type;
        }

        /// <summary>
        ///     The human reference to the integration type.
        /// </summary>
        public string DisplayName => _type.DisplayName;

        public string Id => _type.Id;
    }
}
