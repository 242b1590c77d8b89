/*
 * Produces the settings template for one upload integration instance as a chain of steps. The base
 * constructors run first, so the instance lookup and the uploadable check are registered before
 * this class adds its own four steps. Those steps build the filter context, pick up any client
 * authorisation from the session, fetch the default properties template from the integration
 * service, and map it into an UploadSettingTemplate. State passes between steps through the
 * Injector, ClientAuthorisation and Settings properties, so each step relies on the earlier ones
 * having run.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using PriraTor.WebApps.Integrations.EIS;
using PriraTor.WebApps.Integrations.EIS.Templates;
using PriraTor.WebApps.Util.Filter;
using WelroMex.Session;

namespace WelroMex.WebAPI.Controllers
{
    public class GetUploadIntegrationBuiltInSettingsAction : UploadIntegrationAction
    {
        private readonly IIntegrationService _integrationService;

        public GetUploadIntegrationBuiltInSettingsAction(string instanceId, IIntegrationService integrationService, ISessionService sessionService) : 
            base (instanceId, integrationService, sessionService)
        {
            _integrationService = integrationService;

            AddAction(InitialiseInjector);
            AddAction(GetClientAuthorisation);
            AddAction(GetBuiltInSettings);
            AddAction(Marshal);
        }

        /// <summary>
        /// Built-in fields use FieldName as both Id and Name. They take their static default only
        /// when DefaultToStaticValue is set, and an empty string otherwise. Upload settings fall
        /// back to DefaultValue when Value is null and are never marked required. Custom and Global
        /// keep the empty defaults from the UploadSettingTemplate constructor.
        /// </summary>
        private async Task<System.Net.Http.HttpResponseMessage> Marshal(CancellationToken arg)
        {
            var result = new UploadSettingTemplate
            {
                BuiltIn = Settings.BuiltIn.Select(f =>
                {
                    var field = new ControllerUploadSetting
                    {
                        Name = f.FieldName,
                        Id = f.FieldName
                    };
                    field.Required = f.Mandatory.Value;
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
            // A missing session or missing credentials yield an empty password, so the filter
            // always holds the current user and the integration credentials.
            var session = GetSession();

            Injector = new FilterContextBuilderFactory().Default()
                .AddCurrentUser()
                .AddIntegrationCredentials(session?.Credentials?.Password ?? string.Empty)
                .Build();

            return null;
        }

        public IFilterContext Injector { get; set; }

        public PriraTor.IntegrationServices.Client.ClientAuthorisation ClientAuthorisation { get; private set; }

        protected Task<System.Net.Http.HttpResponseMessage> GetClientAuthorisation(CancellationToken ct)
        {
            // When the session holds no entry for this instance (or there is no session, as for
            // the injector), the authorisation stays null.
            var session = GetSession();
            if (session != null && session.TryGetIntegration(Instance.Id, out var sessionIntegration))
            {
                ClientAuthorisation = sessionIntegration.ClientAuthorisation;
            }

            return Continue();
        }

        private async Task<System.Net.Http.HttpResponseMessage> GetBuiltInSettings(CancellationToken ct)
        {
            // Instance comes from the lookup step, and Injector and ClientAuthorisation come from
            // the two steps before this one. A null ClientAuthorisation is passed through
            // unchanged.
            Settings = await _integrationService.GetUploadDefaultPropertiesTemplate(Instance.Id, Injector, ClientAuthorisation, null, ct);

            return null;
        }

        public UploadDefaultPropertiesTemplate Settings { get; set; }

        /// <summary>
        /// Lets callers build the action from an instance id alone.
        /// </summary>
        public delegate GetUploadIntegrationBuiltInSettingsAction Factory(string instanceId);
    }
}
