/*
 * Fronts a remote integration service for browse, search, upload, lookup and download operations
 * on stored integration instances. Most calls load an instance from the repository and build its
 * connection settings: filter expressions in setting values are resolved and password settings are
 * Base64-encoded. Most calls then layer caller overrides on top and send a request, keyed by the
 * instance's type id, through a client taken from the factory on each call. Responses that carry a
 * status code go through throwIfNotSuccess, which turns every non-success code into a typed
 * exception. Upload tasks are created remotely, then filled, started and watched through the
 * repository and the uploads store, with WatchUploadTask turning watcher callbacks into an
 * awaitable Task.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using PriraTor.WebApps.Integrations.EIS;
using PriraTor.WebApps.Integrations.EIS.Templates;
using PriraTor.WebApps.Util.Filter;
using PriraTor.WebApps.Util.Filter.Runtime;
using PriraTor.IntegrationServices.Client;
using WelroMex.Administration;
using WelroMex.Integrations.Exceptions;
using Serilog;
using AutoMapper;
using ActionInfo = PriraTor.IntegrationServices.Client.ActionInfo;
using CheckUserAuthResponse = PriraTor.IntegrationServices.Client.CheckUserAuthResponse;

namespace WelroMex.Integrations
{
    public class IntegrationService : PriraTor.WebApps.Integrations.EIS.IIntegrationService
    {
        private readonly IntegrationsRepository _repository;
        /// <summary>
        /// Logger scoped to this class, so every entry carries IntegrationService as its source
        /// context.
        /// </summary>
        private readonly ILogger _logger = Log.ForContext<IntegrationService>();
        private readonly ClientFactory _clientFactory;
        /// <summary>
        /// Read only by IsConfigured, through its Cached snapshot.
        /// </summary>
        private readonly SettingsManager _settings;
        /// <summary>
        /// Used only by WatchUploadTask, both to register watchers and as the lock object that
        /// serialises those registrations.
        /// </summary>
        private readonly IUploadsRepository _uploads;

        public IntegrationService(IntegrationsRepository repository, ClientFactory clientFactory, Func<Endpoint> endpoint, SettingsManager settings, IUploadsRepository uploads)
        {
            _repository = repository;
            _clientFactory = clientFactory;
            _settings = settings;
            _uploads = uploads;
        }
        /// <summary>
        /// Returns whatever the repository returns, without guardInstance's logging or not-found
        /// exception.
        /// </summary>
        public Task<IIntegrationInstance> GetInstance(string integrationId, CancellationToken cancellationToken = new CancellationToken())
            => _repository.GetExistingIntegrationInstance(integrationId, cancellationToken);

        /// <summary>
        /// Load results that report an error are dropped, so the sequence can be shorter than the
        /// number of stored instances and never signals which ones failed.
        /// </summary>
        public async Task<IEnumerable<IIntegrationInstance>> GetInstances(CancellationToken ct)
            => (await _repository.GetExistingIntegrationInstances(ct))
                .Where(instanceResult => !instanceResult.HasError)
                .Select(instanceResult => instanceResult.Instance);

        /// <summary>
        /// SingleOrDefault gives null when no type has this id and throws InvalidOperationException
        /// when more than one does.
        /// </summary>
        public async Task<IIntegrationType> GetType(string typeId, CancellationToken ct)
            => (await _repository.GetIntegrationTypes(ct, false)).SingleOrDefault(t => t.Id == typeId);

        public async Task<GetNodeResponse> GetNodeDetails(string instanceId, IDictionary<string, string> browseSettings, string nodeId, string actionId = null, IntegrationOptions integrationOptions = null, CancellationToken cancellationToken = new CancellationToken())
        {
            var instance = await GetInstance(instanceId, cancellationToken);

            // Connection settings are built before overrides are applied, so an override replaces
            // the filter-processed value and is sent as given, without filter processing or
            // password encoding.
            var connectionSettings = getInjectedSettings(instance, integrationOptions?.Filter);
            applyOverrides(integrationOptions?.InstanceOverrides, connectionSettings);
            var getNodeRequest = new GetNodeRequest
            {
                ClientAuthorisation = integrationOptions?.ClientAuthorisation,
                BrowseSettings = settingsValuesFromDictionary(browseSettings),
                ConnectionSettings = settingsValuesFromDictionary(connectionSettings),
                NodeId = nodeId
            };
            // ConfigureAwait(false) lets the rest of the method resume on any thread instead of
            // the caller's captured context.
            var nodeResponse = await createClient().GetNodeByIdAsync(instance.Type.Id, getNodeRequest, actionId, null, cancellationToken).ConfigureAwait(false);

            // Any status other than Success becomes an exception here, so callers only ever
            // receive successful node responses.
            throwIfNotSuccess(nodeResponse.StatusCode, nodeResponse.Errors);
            return nodeResponse;
        }

        public async Task<BrowseTemplate> GetBrowseTemplate(string integrationId, string actionId, CancellationToken ct)
        {
            var integration = await _repository.GetExistingIntegrationInstance(integrationId, ct);
            // Fetches the browse settings definition for this action from the service and pairs it
            // with the instance in the returned template.
            var settings = await _clientFactory.CreateIntegrationsClient().GetBrowseSettingsAsync(integration!.Type.Id, actionId, null, ct);
            return new BrowseTemplate { Instance = integration, Template = settings };
        }

        public async Task<IEnumerable<ActionInfo>> GetBrowseActions(string instanceId, CancellationToken cancellationToken)
        {
            // guardInstance throws InvalidOperationException for an unknown id before any remote
            // call is made.
            var instance = await guardInstance(instanceId, cancellationToken);
            return await _clientFactory.CreateIntegrationsClient().GetBrowseActionsAsync(instance!.Type.Id, null, cancellationToken);
        }

        /// <summary>
        /// Follows the same settings, overrides and status-check pipeline as GetNodeDetails, but
        /// asks the service for the node's children.
        /// </summary>
        public async Task<GetNodeChildrenResponse> GetNodeChildren(string instanceId, IDictionary<string, string> fieldSettings, string nodeId, string actionId = null, IntegrationOptions options = null, CancellationToken cancellationToken = new CancellationToken())
        {
            var instance = await GetInstance(instanceId, cancellationToken);

            var connectionSettings = getInjectedSettings(instance, options?.Filter);
            applyOverrides(options?.InstanceOverrides, connectionSettings);
            var getNodeChildrenRequest = new GetNodeChildrenRequest
            {
                BrowseSettings = settingsValuesFromDictionary(fieldSettings),
                ClientAuthorisation = options?.ClientAuthorisation,
                ConnectionSettings = settingsValuesFromDictionary(connectionSettings),
                NodeId = nodeId
            };
            var nodeResponse = await createClient().GetNodeChildrenAsync(instance.Type.Id, getNodeChildrenRequest,
                actionId, null, cancellationToken).ConfigureAwait(false);

            throwIfNotSuccess(nodeResponse.StatusCode, nodeResponse.Errors);
            return nodeResponse;
        }
        /// <summary>
        /// Builds settings like the browse calls, then returns only the SearchTypes list from a
        /// successful response.
        /// </summary>
        public async Task<IEnumerable<SearchType>> GetSearchTypes(string instanceId, IDictionary<string, string> searchSettings, string actionId, CancellationToken cancellationToken, IntegrationOptions integrationOptions = null)
        {
            var instance = await GetInstance(instanceId, cancellationToken);
            var connectionSettings = getInjectedSettings(instance, integrationOptions?.Filter);
            applyOverrides(integrationOptions?.InstanceOverrides, connectionSettings);
            var getSearchTypesRequest = new GetSearchTypesRequest
            {
                ClientAuthorisation = integrationOptions?.ClientAuthorisation,
                SearchSettings = settingsValuesFromDictionary(searchSettings),
                ConnectionSettings = settingsValuesFromDictionary(connectionSettings)
            };
            var searchResponse = await createClient().GetSearchTypesAsync(instance.Type.Id, getSearchTypesRequest,
                actionId, null, cancellationToken).ConfigureAwait(false);

            throwIfNotSuccess(searchResponse.StatusCode, searchResponse.Errors);
            return searchResponse.SearchTypes;
        }

        public async Task<SearchTemplate> GetSearchTemplate(string instanceId, string actionId, CancellationToken cancellationToken)
        {
            var integration = await guardInstance(instanceId, cancellationToken);
            var settings = await _clientFactory.CreateIntegrationsClient().GetSearchSettingsAsync(integration!.Type.Id, actionId, null, cancellationToken);
            return new SearchTemplate { Instance = integration, Template = settings };
        }

        public async Task<IEnumerable<ActionInfo>> GetSearchActions(string instanceId, CancellationToken cancellationToken)
        {
            var instance = await guardInstance(instanceId, cancellationToken);
            return await _clientFactory.CreateIntegrationsClient().GetSearchActionsAsync(instance!.Type.Id, null, cancellationToken);
        }

        /// <summary>
        /// Takes an instance object rather than an id, so no repository lookup or existence check
        /// happens here.
        /// </summary>
        public async Task<SearchResponse> ExecuteSearch(IIntegrationInstance instance, IDictionary<string, string> searchSettings,
            CancellationToken ct, IEnumerable<SearchConstraint> constraints, SearchQueryOperator logicalOperator, string typeId, IFilterContext filter, string parentId,
            IDictionary<string, string> overrides, ClientAuthorisation clientAuthorisation, string actionId)
        {
            var connectionSettings = getInjectedSettings(instance, filter);
            applyOverrides(overrides, connectionSettings);
            // Each constraint becomes a SearchFilter with the same field, operator and value;
            // ToList enumerates them once, and logicalOperator tells the service how to combine
            // them.
            var searchQuery = new SearchQuery
            {
                Filters = constraints.Select(c => new SearchFilter
                {
                    FieldId = c.FieldId,
                    Operator = c.Operator,
                    Value = c.Value
                }).ToList(),
                Operator = logicalOperator,
                TypeId = typeId
            };

            var searchRequest = new SearchRequest
            {
                ClientAuthorisation = clientAuthorisation,
                ConnectionSettings = settingsValuesFromDictionary(connectionSettings),
                SearchSettings = settingsValuesFromDictionary(searchSettings),
                ParentId = parentId,
                SearchQuery = searchQuery
            };

            var searchResponse = await createClient().ExecuteSearchAsync(instance.Type.Id, searchRequest, actionId, null, ct).ConfigureAwait(false);
            throwIfNotSuccess(searchResponse.StatusCode, searchResponse.Errors);
            return searchResponse;
        }

        /// <summary>
        /// The configuration supplies the built-in fields, upload settings and custom fields that
        /// go into the task unchanged.
        /// </summary>
        public async Task<UploadTask> CreateUploadTask(string instanceId, UploadDefaultPropertiesTemplate configuration,
            CancellationToken ct, IEnumerable<UploadFile> files, IntegrationOptions options, string actionId = null)
        {
            var instance = await _repository.GetExistingIntegrationInstance(instanceId, ct);

            // Connection settings here are the filter-processed instance settings alone, with no
            // override step.
            var connectionSettings = getInjectedSettings(instance, options?.Filter);
            var task = new UploadTask
            {
                BuiltinFields = configuration.BuiltIn,
                ClientAuthorisation = options?.ClientAuthorisation,
                ConnectionSettings = settingsValuesFromDictionary(connectionSettings).Select(s => new Setting
                {
                    Id = s.Id,
                    Value = s.Value
                }),
                UploadSettings = configuration.UploadSettings,
                CustomFields = configuration.CustomSettings,
                Files = files,
                IntegrationId = instance.Type.Id,
                ActionId = actionId
            };

            // The task returned by the service is the one AddFileToUploadTask, BeginUploadTask and
            // WatchUploadTask take as their uploadTask.
            return await createClient().CreateUploadTaskAsync(task, null, ct).ConfigureAwait(false);
        }

        public async Task<IEnumerable<ActionInfo>> GetUploadActions(string instanceId, CancellationToken cancellationToken)
        {
            var instance = await guardInstance(instanceId, cancellationToken);
            return await _clientFactory.CreateIntegrationsClient().GetUploadActionsAsync(instance!.Type.Id, null, cancellationToken);
        }

        /// <summary>
        /// The optional dateTime is passed to the repository unchanged.
        /// </summary>
        public Task<IEnumerable<UploadTask>> GetUploadTasks(CancellationToken ct, DateTime? dateTime)
            => _repository.GetUploadTasks(ct, dateTime);

        public Task AddFileToUploadTask(UploadTask uploadTask, string fileName, Stream stream, CancellationToken ct)
            => _repository.AddFileToUploadTask(uploadTask, fileName, stream, ct);

        public async Task BeginUploadTask(UploadTask uploadTask, CancellationToken ct)
            => await _repository.BeginUploadTask(uploadTask, ct);

        /// <summary>
        /// The upload watcher (IntegrationUploadWatcher) calls the task's callbacks when it sees the
        /// task completed or failed. Processors upload side by side, and the repository's list takes
        /// one adder at a time.
        /// </summary>
        public Task WatchUploadTask(UploadTask uploadTask, string pageId, string userId, string documentName)
        {
            // RunContinuationsAsynchronously keeps code awaiting this task from running inline
            // inside the watcher's callback.
            var outcome = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
            // The Try methods leave the first outcome in place, so a later success or failure
            // callback for the same task is ignored instead of throwing; a failure surfaces as
            // InvalidOperationException carrying the task's StatusMessage.
            lock (_uploads)
                _uploads.AddWatchTask(uploadTask.Id.ToString(), pageId, userId, () => outcome.TrySetResult(true),
                    task => outcome.TrySetException(new InvalidOperationException(task.StatusMessage)), documentName);
            return outcome.Task;
        }

        /// <summary>
        /// Requires an existing instance; filter processing and password encoding apply to its
        /// settings before the request is sent.
        /// </summary>
        public async Task<UploadDefaultPropertiesTemplate> GetUploadDefaultPropertiesTemplate(string instanceId, IFilterContext filter, ClientAuthorisation clientAuthorisation, string actionId, CancellationToken cancellationToken, IDictionary<string, string> overrides = null, bool cached = false)
        {
            var instance = await guardInstance(instanceId, cancellationToken);
            var connectionSettings = getInjectedSettings(instance, filter);
            var getDefaultPropertiesRequest = new GetDefaultUploadPropertiesRequest
            {
                ClientAuthorisation = clientAuthorisation,
                ConnectionSettings = settingsValuesFromDictionary(connectionSettings)
            };

            var defaultPropertiesResponse = await createClient().GetDefaultPropertiesAsync(instance!.Type.Id, getDefaultPropertiesRequest, actionId, null, cancellationToken).ConfigureAwait(false);
            // A null response is reported as a service error before the status check, which would
            // otherwise fail reading StatusCode.
            if (defaultPropertiesResponse == null)
                throw new IntergationsServiceErrorException(new[] { "Service failed to respond" });

            throwIfNotSuccess(defaultPropertiesResponse.StatusCode, defaultPropertiesResponse.Errors);
            // The template records the instance id along with the service's upload settings,
            // built-in fields, field types and whether users may add their own fields.
            var uploadPropertiesTemplate = new UploadDefaultPropertiesTemplate
            {
                InstanceId = instance.Id,
                AllowUserFields = defaultPropertiesResponse.AllowUserToAddFields!.Value,
                UploadSettings = defaultPropertiesResponse.UploadSettings,
                BuiltIn = defaultPropertiesResponse.BuiltinFields,
                FieldTypes = defaultPropertiesResponse.FieldTypes
            };
            return uploadPropertiesTemplate;
        }

        public async Task<LookupTemplate> GetLookupTemplate(string instanceId, string actionId, CancellationToken cancellationToken)
        {
            var integration = await guardInstance(instanceId, cancellationToken);
            var settings = await _clientFactory.CreateIntegrationsClient().GetLookupSettingsAsync(integration!.Type.Id, actionId, null, cancellationToken);
            return new LookupTemplate { Instance = integration, Template = settings };
        }

        public async Task<IEnumerable<ActionInfo>> GetLookupActions(string instanceId, CancellationToken cancellationToken)
        {
            var instance = await guardInstance(instanceId, cancellationToken);
            return await _clientFactory.CreateIntegrationsClient().GetLookupActionsAsync(instance!.Type.Id, null, cancellationToken);
        }

        public async Task<LookupResponse> ExecuteLookup(string instanceId, string actionId, IDictionary<string, string> lookup, CancellationToken cancellationToken, IntegrationOptions options = null)
        {
            // guardInstance ensures the instance exists, so the later instance.Type access has a
            // value.
            var instance = await guardInstance(instanceId, cancellationToken);

            var connectionSettings = getInjectedSettings(instance!, options?.Filter);
            applyOverrides(options?.InstanceOverrides, connectionSettings);
            var lookupRequest = new LookupRequest
            {
                ClientAuthorisation = options?.ClientAuthorisation,
                ConnectionSettings = settingsValuesFromDictionary(connectionSettings),
                LookupSettings = settingsValuesFromDictionary(lookup)
            };

            // The lookup response is returned without a status check, so callers must inspect its
            // status themselves.
            return await _clientFactory.CreateIntegrationsClient()
                .ExecuteLookupAsync(instance.Type.Id, lookupRequest, actionId, null, cancellationToken);

        }

        public Task<CheckUserAuthResponse> CheckUserAuth(IIntegrationInstance instance, IFilterContext filter, ClientAuthorisation clientAuthorisation, IDictionary<string, string> connectionSettingsOverrides, CancellationToken ct)
        {
            // Delegates to the repository, which receives the overrides directly instead of going
            // through applyOverrides.
            return _repository.CheckUserAuth(instance, filter, clientAuthorisation, connectionSettingsOverrides, ct);
        }

        public Task<InteractiveAuthorisationParameters> GetInteractiveAuthorisationParameters(IIntegrationInstance instance, IFilterContext filter, IDictionary<string, string> connectionSettingsOverrides, CancellationToken ct)
        {
            return _repository.GetInteractiveAuthorisationParameters(instance, filter, connectionSettingsOverrides, ct);
        }

        public async Task<IEnumerable<ActionInfo>> GetDownloadActions(string instanceId, CancellationToken cancellationToken)
        {
            var instance = await guardInstance(instanceId, cancellationToken);
            return await _clientFactory.CreateIntegrationsClient().GetDownloadActionsAsync(instance!.Type.Id, null, cancellationToken);
        }

        private IntegrationServicesClient createClient()
        {
            return _clientFactory.CreateIntegrationsClient();
        }

        /// <summary>
        /// Overrides replace existing keys and add new ones; a null overrides map leaves the
        /// settings untouched. For example, settings {Url: a} with overrides {Url: b, User: x}
        /// become {Url: b, User: x}.
        /// </summary>
        private void applyOverrides(IDictionary<string, string> overrides, IDictionary<string, string> connectionSettings)
        {
            if (overrides == null)
                return;
            foreach (var kvp in overrides)
                connectionSettings[kvp.Key] = kvp.Value;
        }

        /// <summary>
        /// Filters are resolved only when a helper is given and the value contains filter
        /// expressions, and the call blocks until Process finishes. The result, filtered or raw,
        /// then passes through encodePassword.
        /// </summary>
        private static string getSettingValue(InstanceSetting s, FilterHelper helper = null)
            => encodePassword(s, helper != null && FilterHelper.ContainsFilters(s.Value) ? helper.Process(s.Value).GetAwaiter().GetResult() : s.Value);

        /// <summary>
        /// A null dictionary yields null rather than an empty sequence; the projection is deferred,
        /// so each enumeration creates new SettingValue objects.
        /// </summary>
        private static IEnumerable<SettingValue> settingsValuesFromDictionary(IDictionary<string, string> input)
            => input?.Select(kvp => new SettingValue
            {
                Id = kvp.Key,
                Value = kvp.Value

            });

        /// <summary>
        /// The generic struct and IConvertible constraint let each response type's own status enum
        /// be passed in; its value is mapped onto IntegrationStatusCode by a mapper built on each
        /// call.
        /// </summary>
        private static void throwIfNotSuccess<TStatusCode>(TStatusCode? statusCode, IEnumerable<string> errors)
            where TStatusCode : struct, IConvertible
        {
            // A response with no status code is treated as an argument error instead of success.
            if (statusCode == null)
                throw new ArgumentNullException(nameof(statusCode));

            switch (new MapperConfiguration(expression =>
            {
            }
            ).CreateMapper().Map<IntegrationStatusCode>(statusCode.Value))
            {
                case IntegrationStatusCode.Unauthorised:
                    throw new UnauthorisedIntegrationException(errors);
                case IntegrationStatusCode.Forbidden:
                    throw new ForbiddenIntegrationException(errors);
                case IntegrationStatusCode.NotFound:
                    // NotFound becomes SearchNotFoundException for every caller, including the
                    // node and upload-properties calls.
                    throw new SearchNotFoundException(errors);
                case IntegrationStatusCode.Unavailable:
                    throw new IntegrationServiceUnavailableException(errors);
                case IntegrationStatusCode.Error:
                    throw new IntergationsServiceErrorException(errors);
                default:
                    // Any mapped value not listed here, such as a code IntegrationStatusCode gains
                    // later, throws ArgumentOutOfRangeException.
                    throw new ArgumentOutOfRangeException();
                case IntegrationStatusCode.Success:
                    // Success is the only case that returns normally.
                    break;
            }
        }

        /// <summary>
        /// Produces one entry per instance setting keyed by its Id; ToDictionary throws
        /// ArgumentException if two settings share an Id.
        /// </summary>
        private Dictionary<string, string> getInjectedSettings(IIntegrationInstance instance, IFilterContext filter)
        {
            if (filter == null)
            {
                // Without a filter context, setting values pass through unprocessed apart from
                // password encoding.
                return instance.Connection.Settings.ToDictionary(s => s.Id, s => getSettingValue(s));
            }

            // One FilterHelper is shared across all settings of the instance, so every value is
            // resolved against the same filter context.
            var helper = new FilterHelper(filter);

            return instance.Connection.Settings.ToDictionary(s => s.Id, s => getSettingValue(s, helper));
        }

        /// <summary>
        /// Only settings whose template uses the Password editor are encoded, after filter
        /// processing. For example, the value abc becomes the bytes 61 62 63 and then YWJj; other
        /// settings pass through unchanged.
        /// </summary>
        private static string encodePassword(InstanceSetting setting, string value)
            => setting.Template.SettingEditor == SettingEditor.Password ? Convert.ToBase64String(Encoding.Default.GetBytes(value)) : value;

        /// <summary>
        /// Logs the lookup and throws InvalidOperationException naming the id when no instance
        /// exists, so callers can dereference the result.
        /// </summary>
        private async Task<IIntegrationInstance> guardInstance(string instanceId, CancellationToken cancellationToken)
        {
            _logger.Debug("Checking if instance: {instanceId}", instanceId);
            var instance = await _repository.GetExistingIntegrationInstance(instanceId, cancellationToken);
            if (instance == null)
            {
                _logger.Warning("Instance {instanceId} not found. Throwing", instanceId);
                throw new InvalidOperationException($"Instance with id {instanceId} does not exist");
            }
            _logger.Debug("Instance {instanceId} found", instanceId);
            return instance;
        }

        /// <summary>
        /// Reports configured only when cached settings exist and their integration Endpoint is a
        /// non-empty string; either gap is logged at debug level and returns false.
        /// </summary>
        public bool IsConfigured()
        {
            var settings = _settings.Cached?.IntegrationSettings;
            if (settings == null)
            {
                _logger.Debug("Settings not available, therefore EIS is not configured");
                return false; // Ensure settings are not null.
            }

            if (string.IsNullOrEmpty(_settings.Cached?.IntegrationSettings?.Endpoint))
            {
                _logger.Debug("EIS Url is not configured");
                return false;
            }
            _logger.Debug("EIS settings are valid and configured");
            return true;
        }
    }
}
