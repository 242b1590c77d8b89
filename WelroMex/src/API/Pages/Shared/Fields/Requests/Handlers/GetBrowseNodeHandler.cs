/*
 * Handles a MediatR browse request for an integration find field. It finds the field on the page,
 * reads the caller's session, resolves the integration instance, and asks the integration service
 * for one node and that node's children. Page field values posted with the request become metadata
 * for a filter context, and that context resolves filter expressions in the field's browse
 * settings and default container. When a session is present, it supplies per-integration
 * credential overrides, client authorisation and the credential password for the filter. When no
 * node id is posted, the configured default container is opened instead.
 */
using PriraTor.IntegrationServices.Client;
using PriraTor.WebApps.Administration.Fields.Integration;
using PriraTor.WebApps.Integrations;
using PriraTor.WebApps.Integrations.EIS;
using PriraTor.WebApps.Metadata;
using PriraTor.WebApps.Metadata.Values;
using PriraTor.WebApps.Util.Filter;
using PriraTor.WebApps.Util.Filter.Runtime;
using WelroMex.API.Pages.Shared.Fields.Models;
using WelroMex.MVC.Shared.Fields;
using WelroMex.Session;
using MediatR;
using Serilog;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace WelroMex.API.Pages.Shared.Fields.Requests.Handlers {
    public class GetBrowseNodeHandler : IRequestHandler<GetBrowseNode, IntegrationBrowseResults> {
        private readonly IFieldLocatorStrategy _fieldLocator;
        private readonly IIntegrationService _integrationService;
        private readonly ISessionService _sessionService;
        private readonly IFormMetadataFactory _metadataFactory;
        private readonly ILogger _logger = Log.ForContext<GetBrowseNodeHandler>();

        public GetBrowseNodeHandler(IFieldLocatorStrategy fieldLocator,
                                    IIntegrationService integrationService,
                                    ISessionService sessionService,
                                    IFormMetadataFactory metadataFactory) {
            _fieldLocator = fieldLocator;
            _integrationService = integrationService;
            _sessionService = sessionService;
            _metadataFactory = metadataFactory;
        }

        public async Task<IntegrationBrowseResults> Handle(GetBrowseNode getBrowseNode, CancellationToken cancellationToken) {
            var field = _fieldLocator.GetField<IntegrationFindField>(getBrowseNode.PageId, getBrowseNode.FieldId);
            // A missing session is treated as null rather than an error, so overrides, credentials
            // and client authorisation are simply left empty. It is read before the first await,
            // past which the request's context may be gone.
            var session = getSession(out var retrieved)
                              ? retrieved
                              : null;

            var integration = await getIntegration(field);
            return await browseNode(cancellationToken, integration, field.Browse.ActionId, field, getBrowseNode.Payload.NodeId, getBrowseNode.PageId, getBrowseNode.Payload, session);
        }

        /// <summary>
        /// The order of steps is required: posted values become metadata first, the filter is built
        /// from that metadata, and only then can settings and the default node be resolved. Both
        /// service calls receive the same filter, client authorisation and overrides, each wrapped
        /// in its own IntegrationOptions.
        /// </summary>
        private async Task<IntegrationBrowseResults> browseNode(CancellationToken cancellationToken, IIntegrationInstance integration, string actionId, IntegrationFindField field, string nodeId, string pageId, IntegrationBrowsePayload payload, ISession session) {
            IDictionary<string, string> overrides = getOverrides(session, integration.Id);
            var fields = await getFields(pageId, payload.Fields, cancellationToken);
            var filter = createFilter(session, fields);
            var filterHelper = new FilterHelper(filter);
            var settings = await SettingMapper.Map(field.Browse.Settings, filter);
            var clientAuth = getClientAuth(integration.Id, session);

            // Only a null id triggers the default lookup. An empty string is passed to the service
            // unchanged.
            if (nodeId == null) {
                nodeId = getDefaultNode(field, filterHelper);
            }

            var node = await _integrationService.GetNodeDetails(integration.Id, settings, nodeId, actionId, new IntegrationOptions(filter, clientAuth, overrides), cancellationToken);
            // Children are requested for the id returned in the details response, not for the
            // nodeId variable, so the listing follows whichever node the service reported.
            var nodeChildren = await _integrationService.GetNodeChildren(integration.Id, settings, node.Node.Id, actionId, new IntegrationOptions(filter, clientAuth, overrides), cancellationToken);

            return IntegrationBrowseResults.FromIntegrationClient(node, nodeChildren);
        }

        /// <summary>
        /// Turns the posted field values into page metadata. A null dictionary yields the empty
        /// collection, so filters see no page values. Otherwise each pair is copied into a
        /// NameValueCollection, and the metadata factory interprets it against the page's field
        /// definitions.
        /// </summary>
        private async Task<IMetadataCollection> getFields(string pageId, Dictionary<string, string> requestFields, CancellationToken ct) {
            if (requestFields == null) {
                return MetadataCollection.Empty;
            }

            // Get metadata for the page
            var fields = _fieldLocator.GetFields(pageId);
            var data = new NameValueCollection();

            // Each dictionary key is unique, so every name in the collection gets exactly one
            // value.
            foreach (var requestField in requestFields) {
                data.Add(requestField.Key, requestField.Value);
            }

            try {
                return await _metadataFactory.From(data, fields, ct, true);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Runs the configured default container through the filter helper and blocks until the
        /// result arrives. A non-empty filtered value wins; otherwise the configured text is kept
        /// unresolved. For example, if an expression resolves to an empty string, the raw
        /// expression text is used as the node id. If no default container is configured, this
        /// returns null, and that null then goes to GetNodeDetails as the node id.
        /// </summary>
        private string getDefaultNode(IntegrationFindField field, FilterHelper filterHelper) {
            _logger.Debug("node not provided, checking to see if default container configured");
            var filteredConfig = filterHelper.Process(field.Browse?.DefaultContainer).ConfigureAwait(false).GetAwaiter().GetResult();
            var nodeId = field.Browse?.DefaultContainer;
            if (!string.IsNullOrEmpty(filteredConfig)) {
                nodeId = filteredConfig;
            }

            if (nodeId == null) {
                _logger.Debug("No default node configured");
                return null;
            }

            _logger.Debug("Using default container {nodeId}", nodeId);

            return nodeId;
        }

        /// <summary>
        /// Returns the client authorisation the session stores for this integration. It returns
        /// null when there is no session or the session has no entry for the integration id.
        /// </summary>
        private ClientAuthorisation getClientAuth(string integrationId, ISession session) {
            if (session != null && session.TryGetIntegration(integrationId, out var integration)) {
                return integration.ClientAuthorisation;
            }

            return null;
        }

		/// <summary>
		/// The caller always ends up with a resolved session or null. A missing session id returns
		/// true with a null session, and an id the session service cannot resolve returns false,
		/// which Handle also turns into null.
		/// </summary>
		private bool getSession(out ISession session) {
			session = null;

			var sessionId = Session.Session.Get();
			if (sessionId == null) {
				return true;
			}

			// no session provided (e.g. Page design) cause no error
			// mainly used to map settings
			return _sessionService.TryGet(sessionId, out session, true);
		}

        /// <summary>
        /// Filter context for the browse settings and default container: default values, the
        /// current user, the posted page metadata, and the session's credential password. The
        /// password falls back to an empty string whenever the session, its credentials or the
        /// password is null.
        /// </summary>
        private IFilterContext createFilter(ISession session, IMetadataCollection metadata) {
            return new FilterContextBuilderFactory()
                .Default()
                .AddCurrentUser()
                .AddMetadata(metadata)
                .AddIntegrationCredentials(session?.Credentials?.Password ?? string.Empty)
                .Build();
        }

        /// <summary>
        /// Always returns a new dictionary. It stays empty unless the session holds credentials for
        /// this integration, in which case Username and Password entries carry them into
        /// IntegrationOptions.
        /// </summary>
        private IDictionary<string, string> getOverrides(ISession session, string integrationId) {
            IDictionary<string, string> overrides = new Dictionary<string, string>();
            if (session != null && session.TryGetIntegration(integrationId, out var integration) && integration.Credentials != null) {
                overrides["Username"] = integration.Credentials.Username;
                overrides["Password"] = integration.Credentials.Password;
            }

            return overrides;
        }

        /// <summary>
        /// Copies the browse settings into a dictionary by key; ToDictionary throws if two settings
        /// share a key.
        /// </summary>
        private IDictionary<string, string> getSettings(IntegrationFindField field) {
            return field.Browse.Settings.ToDictionary(s => s.Key, s => s.Value);
        }

        /// <summary>
        /// Uses CancellationToken.None, so resolving the instance is not cancelled together with
        /// the request.
        /// </summary>
        private async Task<IIntegrationInstance> getIntegration(IntegrationFindField field) {
            return await _integrationService.GetInstance(field.IntegrationId, CancellationToken.None);
        }

    }
}
