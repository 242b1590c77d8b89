/*
 * Handles the administration requests for the integration service connection and its connector
 * instances. Creation and update both copy name, description and each connection setting value
 * from the request onto an instance from IntegrationsRepository, either a fresh template or the
 * stored instance, and pass it back to the repository. Deletion instead removes the instance from
 * the cached settings through SettingsManager and saves them. Reading the configuration combines
 * the stored endpoint and API key with live data from the integration service. Saving it clears
 * the repository cache when the connection details change, then re-runs the read request through
 * MediatR.
 */
using PriraTor.WebApps.Administration.Infrastructure.Models;
using PriraTor.WebApps.Integrations.EIS;
using WelroMex.Administration;
using WelroMex.API.Administration.Integrations.Models;
using WelroMex.Integrations;
using PriraTor.IntegrationServices.Client;
using WelroMex.Interfaces.Services;
using WelroMex.New_Core.Types.Configuration;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using WelroMex.API.Administration.IntegrationSettings.Models;
using MediatR;

namespace WelroMex.API.Administration.IntegrationSettings.Requests.Handlers
{
    /// <summary>
    /// Updates an existing connector instance and returns the same instance object it handed to the
    /// repository.
    /// </summary>
    public static class UpdateConnectorInstanceHandler
    {
        public class Handler : IRequestHandler<UpdateConnectorInstanceRequest, IIntegrationInstance>
        {
            private readonly IMediator _mediator;
            private readonly IConfigurationService _configurationService;
            private readonly IntegrationsRepository _integrationsRepository;
            private readonly SettingsManager _settingsManager;

            public Handler(
                IMediator mediator,
                IConfigurationService configurationService,
                SettingsManager settingsManager,
                IntegrationsRepository integrationsRepository)
            {
                _configurationService = configurationService;
                _settingsManager = settingsManager;
                _integrationsRepository = integrationsRepository;
                _mediator = mediator;
            }

            /// <summary>
            /// Loads the stored instance by the request's Id before applying changes, so only the
            /// fields set below differ from what is stored.
            /// </summary>
            public async Task<IIntegrationInstance> Handle(UpdateConnectorInstanceRequest request, CancellationToken cancellationToken)
            {
                // Convert the request instance details to an integration instance
                var instance = await _integrationsRepository.GetExistingIntegrationInstance(request.ConnectorInstance.Id, cancellationToken);
                instance.Name = request.ConnectorInstance.Name;
                instance.Description = request.ConnectorInstance.Description;

                // Walks the instance's own settings rather than the request's, so settings sent
                // for Ids the instance lacks are ignored. Each setting Id on the instance must
                // have a match in the request, or cs is null and reading its Value throws.
                foreach (var setting in instance.Connection.Settings)
                {
                    var cs = request.ConnectorInstance.ConnectionSettings.FirstOrDefault(cs => cs.Id == setting.Id);
                    setting.Value = cs.Value;
                }
                _integrationsRepository.UpdateExistingConnectorInstance(instance);

                return instance;
            }
        }
    }

    /// <summary>
    /// Deletes a connector instance from the cached integration settings and persists the change.
    /// </summary>
    public static class DeleteConnectorInstanceHandler
    {
        public class Handler : IRequestHandler<DeleteConnectorInstanceRequest, bool>        
        {
            private readonly IMediator _mediator;
            private readonly IConfigurationService _configurationService;
            private readonly IntegrationsRepository _integrationsRepository;
            private readonly SettingsManager _settingsManager;

            public Handler(
                IMediator mediator,
                IConfigurationService configurationService,
                SettingsManager settingsManager,
                IntegrationsRepository integrationsRepository)
            {
                _configurationService = configurationService;
                _settingsManager = settingsManager;
                _integrationsRepository = integrationsRepository;
                _mediator = mediator;
            }

            public async Task<bool> Handle(DeleteConnectorInstanceRequest request, CancellationToken cancellationToken)
            {
                // First throws InvalidOperationException when no instance has the requested Id.
                // The handler therefore either removes one instance and returns true or fails, and
                // it never returns false.
                var instance = _settingsManager.Cached.IntegrationSettings.Instances.First(i => i.Id == request.ConnectorInstanceId);
                _settingsManager.Cached.IntegrationSettings.Instances.Remove(instance);
                // Save runs after the removal, so the persisted settings no longer include the
                // instance.
                _settingsManager.Save();                
                return true;
            }       
        }
    }

    /// <summary>
    /// Returns a new-instance template for the given Id, wrapped in the API model, without saving
    /// anything.
    /// </summary>
    public static class GetConnectorInstanceTemplateHandler
    {
        public class Handler : IRequestHandler<GetConnectorInstanceTemplateRequest, ConnectorInstanceModel>
        {
            private readonly IntegrationsRepository _integrationsRepository;

            public Handler(
                IConfigurationService configurationService,
                SettingsManager settingsManager,
                IntegrationsRepository integrationsRepository)
            {
                _integrationsRepository = integrationsRepository;
            }

            public async Task<ConnectorInstanceModel> Handle(GetConnectorInstanceTemplateRequest request, CancellationToken cancellationToken)
            {
                return new ConnectorInstanceModel(await _integrationsRepository.GenerateNewIntegrationInstanceTemplate(request.ConnectorInstanceId, cancellationToken));
            }

        }
    }

    /// <summary>
    /// Builds the connector configuration view from the stored settings plus whatever the
    /// integration service reports.
    /// </summary>
    public static class GetConnectorsConfigurationHandler
    {
        public class Handler : IRequestHandler<GetConnectorsConfigurationRequest, ConnectorsConfiguration>
        {
            private readonly IConfigurationService _configurationService;
            private readonly IntegrationsRepository _integrationsRepository;
            private readonly SettingsManager _settingsManager;

            public Handler(
                IConfigurationService configurationService,
                SettingsManager settingsManager,
                IntegrationsRepository integrationsRepository)
            {
                _configurationService = configurationService;
                _settingsManager = settingsManager;
                _integrationsRepository = integrationsRepository;
            }

            public async Task<ConnectorsConfiguration> Handle(GetConnectorsConfigurationRequest request, CancellationToken cancellationToken)
            {
                // Read outside the try, so the endpoint and API key are returned even when the
                // integration service cannot be reached.
                var connectorConfig = _configurationService.GetConnectorSettings();
                IntegrationServiceModel integrationServiceModel = null;
                ServiceStatus serviceStatus = null;

                // The three repository calls run one after another. If any of them throws, the
                // empty catch leaves both Service and ServiceStatus null, and the request still
                // succeeds with just the stored settings.
                try
                {
                    // Load the integrations info
                    var integrationTypes = await _integrationsRepository.GetIntegrationTypes(cancellationToken, false);
                    var integrationInstances = await _integrationsRepository.GetExistingIntegrationInstances(cancellationToken);
                    var integrationStatus = await _integrationsRepository.GetCurrentIntegrationServiceInfo(cancellationToken);

                    // Each field is null when the service returns no info, and
                    // RequestsSinceStartup holds the request count as a string.
                    serviceStatus = new ServiceStatus
                    {
                        ServerVersion = integrationStatus?.ServerVersion,
                        MinimumAPIVersion = integrationStatus?.MinimumApiVersion,
                        LatestAPIVersion = integrationStatus?.LatestApiVersion,
                        ServiceStarted = integrationStatus?.StartedAt,
                        RequestsSinceStartup = integrationStatus?.TotalRequests.ToString()
                    };

                    // These Select calls are lazy, so the model constructors run when the
                    // sequences are enumerated later, outside this try, and their exceptions are
                    // not caught here.
                    integrationServiceModel = new IntegrationServiceModel()
                    {
                        IntegrationTypes = integrationTypes.Select(type => new ConnectorTypeModel(type)),
                        IntegrationInstances = integrationInstances.Select(instanceResult => new ConnectorInstanceModel(instanceResult.Instance)
                        {
                            IsAvailable = !instanceResult.HasError
                        })
                    };
                }
                catch { }

                var connectors = new ConnectorsConfiguration
                {
                    Endpoint = connectorConfig.Endpoint,
                    Service = integrationServiceModel,
                    ServiceApiKey = connectorConfig.ApiKey,
                    ServiceStatus = serviceStatus
                };
                return connectors;
            }
        }
    }

    /// <summary>
    /// Creates a connector instance from a fresh template, fills it from the request and adds it
    /// through the repository.
    /// </summary>
    public static class CreateConnectorInstanceHandler
    {
        public class Handler : IRequestHandler<CreateConnectorInstanceRequest, IIntegrationInstance>
        {
            private readonly IMediator _mediator;
            private readonly IConfigurationService _configurationService;
            private readonly IntegrationsRepository _integrationsRepository;
            private readonly SettingsManager _settingsManager;

            public Handler(
                IMediator mediator,
                IConfigurationService configurationService,
                SettingsManager settingsManager,
                IntegrationsRepository integrationsRepository)
            {
                _configurationService = configurationService;
                _settingsManager = settingsManager;
                _integrationsRepository = integrationsRepository;
                _mediator = mediator;
            }

            public async Task<IIntegrationInstance> Handle(CreateConnectorInstanceRequest request, CancellationToken cancellationToken)
            {
                // Convert the request instance details to an integration instance
                var instance = await _integrationsRepository.GenerateNewIntegrationInstanceTemplate(request.ConnectorInstance.Id, cancellationToken);
                instance.Name = request.ConnectorInstance.Name;
                instance.Description = request.ConnectorInstance.Description;

                // Uses the same rule as update: template settings are filled by matching Id, and
                // each template setting needs a matching entry in the request or cs is null.
                foreach (var setting in instance.Connection.Settings)
                {
                    var cs = request.ConnectorInstance.ConnectionSettings.FirstOrDefault(cs => cs.Id == setting.Id);
                    setting.Value = cs.Value;
                }

                // The returned instance is the filled template object that was passed to the
                // repository.
                _integrationsRepository.AddConnectorInstance(instance);

                return instance;
            }
        }
    }

    /// <summary>
    /// Saves the service endpoint and API key, then returns the configuration as the read handler
    /// builds it.
    /// </summary>
    public static class SetconnectorsConfigurationHandler
    {
        public class Handler : IRequestHandler<SetConnectorsConfigurationRequest, ConnectorsConfiguration>
        {
            private readonly IMediator _mediator;
            private readonly IConfigurationService _configurationService;
            private readonly IntegrationsRepository _integrationsRepository;
            private readonly SettingsManager _settingsManager;

            public Handler(
                IMediator mediator,
                IConfigurationService configurationService,
                SettingsManager settingsManager,
                IntegrationsRepository integrationsRepository)
            {
                _configurationService = configurationService;
                _settingsManager = settingsManager;
                _integrationsRepository = integrationsRepository;
                _mediator = mediator;
            }

            public async Task<ConnectorsConfiguration> Handle(SetConnectorsConfigurationRequest request, CancellationToken cancellationToken)
            {
                var newSettings = request.ConnectorsConfiguration;

                var connectorSettings = _configurationService.GetConnectorSettings();
                // Computed before the fields are overwritten because it compares old values
                // against new ones. For example, changing only the API key still sets it to true.
                var truncateCache = (connectorSettings.Endpoint != newSettings.Endpoint ||
                                     connectorSettings.ApiKey != newSettings.ServiceApiKey);
                connectorSettings.Endpoint = newSettings.Endpoint;
                connectorSettings.ApiKey = newSettings.ServiceApiKey;

                if (truncateCache)
                {
                    // Runs before the new settings are saved, and only when the endpoint or key
                    // differ.
                    _integrationsRepository.TruncateCache();
                }
                _configurationService.SaveConnectorSettings(connectorSettings);

                // Sending GetConnectorsConfigurationRequest re-reads the saved connector settings
                // and queries the service again, so a failing service yields null Service and
                // ServiceStatus here too.
                return await _mediator.Send(new GetConnectorsConfigurationRequest(), cancellationToken);
            }
        }
    }
}
