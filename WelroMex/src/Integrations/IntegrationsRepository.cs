/*
 * Joins the instances in the settings store with the types and connection templates the
 * integration service reports. Both are cached, types in IntegrationsTypeCache and templates per
 * type id, until TruncateCache clears them. Apart from cancellation, a failure to get types or a
 * template does not stop loading; the instance is built from its stored values and returned with
 * the error. Writes convert instances back to their stored form and save the store, and every
 * service call builds a new client through the factory.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using PriraTor.IntegrationServices.Client;
using PriraTor.WebApps.Integrations.EIS;
using Serilog;
using WelroMex.Models.Shared;

namespace WelroMex.Integrations
{
    /// <summary>
    /// The site's integration instances, as stored in its settings, joined with what the
    /// integration service says of their types; and the service's upload tasks. Instances are
    /// handed out as copies, so a change is kept only through Add or Update. The calls that fill
    /// placeholders are in IntegrationsRepository.Metadata.cs.
    /// </summary>
    public partial class IntegrationsRepository
    {
        private readonly ILogger _logger = Log.ForContext<IntegrationsRepository>();
        /// <summary>
        /// Resolved on every call, so clients use the endpoint and key as currently configured.
        /// </summary>
        private readonly Func<ClientFactory> _clientFactory;
        private readonly IIntegrationInstanceStore _store;
        private readonly IntegrationsTypeCache _types;
        /// <summary>
        /// Templates keyed by type id, filled lazily by getConnectionTemplate and emptied only by
        /// TruncateCache.
        /// </summary>
        private readonly ConcurrentDictionary<string, IList<Setting>> _connectionTemplates = new ConcurrentDictionary<string, IList<Setting>>();

        public IntegrationsRepository(Func<ClientFactory> clientFactory, IIntegrationInstanceStore store)
        {
            _clientFactory = clientFactory;
            _store = store;
            // The type cache receives the same factory, so it also reaches the current endpoint.
            _types = new IntegrationsTypeCache(clientFactory);
        }

        public Task<IEnumerable<IIntegrationType>> GetIntegrationTypes(CancellationToken ct, bool forceRefresh)
            => _types.GetTypes(ct, forceRefresh);

        public Task<ServiceInfo> GetCurrentIntegrationServiceInfo(CancellationToken ct)
            => client().GetServiceInfoAsync(null, ct);

        /// <summary>
        /// Null when no instance has the id.
        /// </summary>
        public async Task<IIntegrationInstance> GetExistingIntegrationInstance(string integrationId, CancellationToken ct)
        {
            // With duplicate ids the first stored instance is used.
            var stored = _store.Instances.FirstOrDefault(i => i.Id == integrationId);
            // Single holds because exactly one stored instance goes in; the result's error is
            // dropped, so a failed lookup still returns an instance built from stored values.
            return stored == null ? null : (await load(new[] { stored }, ct)).Single().Instance;
        }

        /// <summary>
        /// ToList takes a snapshot, so loading does not walk the live store list.
        /// </summary>
        public async Task<IEnumerable<IntegrationInstanceResult>> GetExistingIntegrationInstances(CancellationToken ct)
            => await load(_store.Instances.ToList(), ct);

        /// <summary>
        /// A new instance of the type with a new id, its connection settings at their defaults;
        /// it is stored only when added.
        /// </summary>
        public async Task<IIntegrationInstance> GenerateNewIntegrationInstanceTemplate(string typeId, CancellationToken ct)
        {
            // Types come through the cache without a forced refresh.
            var type = (await GetIntegrationTypes(ct, false)).FirstOrDefault(t => t.Id == typeId)
                       ?? throw new InvalidOperationException($"The integration service offers no integration type {typeId}");
            var template = await getConnectionTemplate(typeId, ct);
            // The id is a hyphenated GUID; since the stored instance has no values, build gives
            // every template setting its default.
            return build(new SavedIntegrationInstance { Id = Guid.NewGuid().ToString("D"), TypeId = typeId, Name = type.DisplayName }, type, template);
        }

        public void AddConnectorInstance(IIntegrationInstance instance)
        {
            // toStored keeps only ids and values, so the type and templates are not saved.
            _store.Instances.Add(toStored(instance));
            _store.Save();
            _logger.Information("Added integration instance {instanceId} of type {typeId}", instance.Id, instance.Type.Id);
        }

        public void UpdateExistingConnectorInstance(IIntegrationInstance instance)
        {
            // Instances are matched by id and the first match is replaced; an unknown id throws
            // rather than being added.
            var index = _store.Instances.ToList().FindIndex(i => i.Id == instance.Id);
            if (index < 0)
            {
                throw new InvalidOperationException($"Integration instance {instance.Id} does not exist");
            }

            _store.Instances[index] = toStored(instance);
            _store.Save();
            _logger.Information("Updated integration instance {instanceId}", instance.Id);
        }

        /// <summary>
        /// Forgets what the service said, e.g. after its endpoint or key changed.
        /// </summary>
        public void TruncateCache()
        {
            _types.Clear();
            // The next load or template request fetches again from the service.
            _connectionTemplates.Clear();
        }

        public Task<IEnumerable<ActionInfo>> GetBrowseActions(IIntegrationType type, CancellationToken ct)
            => client().GetBrowseActionsAsync(type.Id, null, ct);

        public Task<IEnumerable<UploadTask>> GetUploadTasks(CancellationToken ct, DateTime? since)
            => client().GetUploadTasksAsync(since, null, ct);

        public Task AddFileToUploadTask(UploadTask uploadTask, string fileName, Stream stream, CancellationToken ct)
            => client().AddFileToUploadTaskAsync(uploadTask.Id, fileName, stream, null, ct);

        public async Task BeginUploadTask(UploadTask uploadTask, CancellationToken ct)
            => await client().BeginUploadTaskAsync(uploadTask.Id, null, ct);

        private IntegrationServicesClient client() => _clientFactory().CreateIntegrationsClient();

        /// <summary>
        /// Types are fetched once per batch; a failure is logged, kept and reported as the error of
        /// each instance in the batch.
        /// </summary>
        private async Task<IList<IntegrationInstanceResult>> load(IList<SavedIntegrationInstance> stored, CancellationToken ct)
        {
            IList<IIntegrationType> types = null;
            Exception typesError = null;
            try
            {
                types = (await GetIntegrationTypes(ct, false)).ToList();
            }
            catch (Exception e) when (!(e is OperationCanceledException))
            {
                _logger.Warning(e, "Could not get the integration types");
                typesError = e;
            }

            var results = new List<IntegrationInstanceResult>();
            foreach (var instance in stored)
            {
                var type = types?.FirstOrDefault(t => t.Id == instance.TypeId);
                if (type == null)
                {
                    results.Add(new IntegrationInstanceResult(
                        build(instance, new IntegrationType { Id = instance.TypeId, DisplayName = instance.TypeId }, null),
                        typesError ?? new InvalidOperationException($"The integration service offers no integration type {instance.TypeId}")));
                    continue;
                }

                try
                {
                    // Templates are cached per type, so several instances of one type cost a
                    // single service call.
                    results.Add(new IntegrationInstanceResult(build(instance, type, await getConnectionTemplate(type.Id, ct))));
                }
                catch (Exception e) when (!(e is OperationCanceledException))
                {
                    _logger.Warning(e, "Could not get the connection settings of integration type {typeId}", type.Id);
                    results.Add(new IntegrationInstanceResult(build(instance, type, null), e));
                }
            }

            return results;
        }

        private async Task<IList<Setting>> getConnectionTemplate(string typeId, CancellationToken ct)
        {
            // Two concurrent misses may both call the service; GetOrAdd keeps the first list
            // stored and both callers get that one.
            if (_connectionTemplates.TryGetValue(typeId, out var template))
            {
                return template;
            }

            template = (await client().GetConnectionSettingsAsync(typeId, null, ct)).ToList();
            return _connectionTemplates.GetOrAdd(typeId, template);
        }

        /// <summary>
        /// The connector's template decides which settings the instance has: stored values are
        /// kept, new settings start at their defaults. Without a template the stored values are
        /// shown as plain text settings.
        /// </summary>
        private static SavedIntegrationInstance build(SavedIntegrationInstance stored, IIntegrationType type, IList<Setting> template)
        {
            // A null connection counts as no stored values.
            var values = stored.Connection?.Settings ?? new InstanceSetting[0];
            // For example, a template with url (default a) and user (default null) plus stored
            // values url=b and old=c gives url=b and user=null, and old is dropped; a stored null
            // value also falls back to the default.
            return new SavedIntegrationInstance
            {
                Id = stored.Id,
                Name = stored.Name,
                Description = stored.Description,
                TypeId = type.Id,
                Type = type,
                Connection = new InstanceConnection
                {
                    Settings = template == null
                        ? values.Select(s => new InstanceSetting { Id = s.Id, Value = s.Value, Template = new Setting { Id = s.Id, DisplayName = s.Id } }).ToArray()
                        : template.Select(t => new InstanceSetting
                        {
                            Id = t.Id,
                            Value = values.FirstOrDefault(s => s.Id == t.Id)?.Value ?? t.DefaultValue,
                            Template = t
                        }).ToArray()
                }
            };
        }

        /// <summary>
        /// Only ids and values are copied; build attaches the type and templates again on load.
        /// </summary>
        private static SavedIntegrationInstance toStored(IIntegrationInstance instance) => new SavedIntegrationInstance
        {
            Id = instance.Id,
            Name = instance.Name,
            Description = instance.Description,
            TypeId = instance.Type.Id,
            Connection = new InstanceConnection
            {
                Settings = instance.Connection.Settings.Select(s => new InstanceSetting { Id = s.Id, Value = s.Value }).ToArray()
            }
        };
    }
}
