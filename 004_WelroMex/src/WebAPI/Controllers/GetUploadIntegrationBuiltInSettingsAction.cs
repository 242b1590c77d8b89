using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using WelroMex.Integrations;
using WelroMex.Interfaces.Services;

namespace WelroMex.WebAPI.Controllers
{
    /// <summary>
    /// Returns the built-in field defaults and upload settings for one upload integration instance.
    /// Custom and Global keep their empty defaults.
    /// </summary>
    public class GetUploadIntegrationBuiltInSettingsAction : UploadIntegrationAction
    {
        private readonly IIntegrationService _integrationService;

        /// <summary>
        /// Base constructors run first, so the instance lookup and the uploadable check are
        /// registered before these steps. Each step below reads what an earlier one set.
        /// GetClientAuthorisation needs Instance, GetBuiltInSettings needs Injector and
        /// ClientAuthorisation, and Marshal needs Settings.
        /// </summary>
        public GetUploadIntegrationBuiltInSettingsAction(string instanceId, IIntegrationService integrationService) : 
            base (instanceId, integrationService)
        {
            _integrationService = integrationService;

            AddAction(InitialiseInjector);
            AddAction(GetClientAuthorisation);
            AddAction(GetBuiltInSettings);
            AddAction(Marshal);
        }

        private async Task<System.Net.Http.HttpResponseMessage> Marshal(CancellationToken arg)
        {
            var result = new UploadSettingTemplate
            {
                BuiltIn = Settings.BuiltInFields.Select(f =>
                {
                    // The field name doubles as the id.
                    var field = new ControllerUploadSetting
                    {
                        Name = f.FieldName,
                        Id = f.FieldName
                    };
                    field.Required = f.Mandatory.Value;
                    // The static default is offered only when the field is flagged to use it.
                    // Otherwise the value is an empty string.
                    field.Value = f.DefaultToStaticValue.Value ? f.StaticValueDefault : string.Empty;
                    return field;
                }).ToArray(),
                Upload = Settings.UploadSettings.Select(f => new ControllerUploadSetting
                {
                    Name = f.DisplayName,
                    Id = f.Id,
                    Value = f.Value ?? f.DefaultValue,
                    Required = false
                }).ToArray()
            };

            return Ok(result);
        }

        protected Task<System.Net.Http.HttpResponseMessage> InitialiseInjector(CancellationToken ct)
        {
            // A missing session or missing credentials yield empty strings, so the injector always
            // gets both keys.
            var session = GetSession();

            var parameters = new Dictionary<string, string>
            {
                { "username", session?.Credentials?.Username ?? string.Empty },
                { "password", session?.Credentials?.Password ?? string.Empty }
            };

            Injector = new IntegrationPlaceholderInjector(parameters);

            return null;
        }

        public IntegrationPlaceholderInjector Injector { get; set; }

        public PriraTor.IntegrationServices.Client.ClientAuthorisation ClientAuthorisation { get; private set; }

        protected Task<System.Net.Http.HttpResponseMessage> GetClientAuthorisation(CancellationToken ct)
        {
            // SingleOrDefault throws if the session holds more than one entry for this instance.
            // When there is none, the authorisation stays null.
            var sessionIntegration = GetSession().Integrations.SingleOrDefault(c => c.IntegrationId == Instance.Id);

            ClientAuthorisation = sessionIntegration?.ClientAuthorisation;

            return Continue();
        }

        private async Task<System.Net.Http.HttpResponseMessage> GetBuiltInSettings(CancellationToken ct)
        {
            Settings = await _integrationService.GetUploadDefaultPropertiesTemplate(Instance, ct, Injector, ClientAuthorisation);

            return null;
        }

        public UploadDefaultPropertiesTemplate Settings { get; set; }

        /// <summary>
        /// Lets the container supply the service while the caller supplies only the instance id.
        /// </summary>
        public delegate GetUploadIntegrationBuiltInSettingsAction Factory(string instanceId);
    }
}
