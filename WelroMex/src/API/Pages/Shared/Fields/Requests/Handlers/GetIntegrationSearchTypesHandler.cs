/*
 * Handles a MediatR request for the search types an integration find field offers. It finds the
 * field and rejects fields that are missing or have search disabled. It then turns the posted page
 * values into metadata and a filter context, resolves filter expressions in the search settings,
 * and asks the integration service for the types. The session, client authorisation and overrides
 * come from helpers in IntegrationFieldHandlerBase.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using PriraTor.IntegrationServices.Client;
using PriraTor.WebApps.Administration.Fields.Integration;
using PriraTor.WebApps.Integrations;
using PriraTor.WebApps.Integrations.EIS;
using PriraTor.WebApps.Metadata;
using PriraTor.WebApps.Metadata.Values;
using PriraTor.WebApps.Util.Filter;
using WelroMex.API.Pages.Shared.Fields.Models;
using WelroMex.MVC.Shared.Fields;
using WelroMex.Pages;
using WelroMex.Session;
using MediatR;

namespace WelroMex.API.Pages.Shared.Fields.Requests.Handlers {
	public class GetIntegrationSearchTypesHandler : IntegrationFieldHandlerBase, IRequestHandler<GetIntegrationSearchTypes, IntegrationSearchTypes> {
		private readonly IIntegrationService _integrationService;
		private readonly IFieldLocatorStrategy _fieldLocator;
		private readonly IFormMetadataFactory _metadataFactory;

		public GetIntegrationSearchTypesHandler(IIntegrationService integrationService, IPageService pageService, ISessionService sessionService, IFieldLocatorStrategy fieldLocator, IFormMetadataFactory metadataFactory)
			: base(pageService, sessionService) {
			_integrationService = integrationService;
			_fieldLocator = fieldLocator;
			_metadataFactory = metadataFactory;
		}

		public async Task<IntegrationSearchTypes> Handle(GetIntegrationSearchTypes request, CancellationToken cancellationToken) {
			var field = _fieldLocator.GetField<IntegrationFindField>(request.PageId, request.FieldId);

			// A missing field and a field whose search is absent or disabled both throw the same
			// InvalidOperationException, with no message, before any metadata or service work is
			// done.
			if (field == null) {
				throw new InvalidOperationException();
			}

			if (field.Search == null || !field.Search.Enabled) {
				throw new InvalidOperationException();
			}

			var instanceId = field.IntegrationId;
			var actionId = field.Search.ActionId;

			// Get metadata for the page
			var fields = await getFields(request.PageId, request.Payload.Fields, cancellationToken);
			var session = GetSession();
			var filter = createFilter(session, fields);

			var settings = await SettingMapper.Map(field.Search.Settings, filter);
			var options = getOptions(field, filter);

			var searchTypes = await _integrationService.GetSearchTypes(instanceId, settings, actionId, cancellationToken, options);
			return buildModel(searchTypes);
		}

		private IFilterContext createFilter(ISession session, IMetadataCollection fields) {
			return new FilterContextBuilderFactory()
				.Default()
				.AddCurrentUser()
				.AddMetadata(fields)
				.AddIntegrationCredentials(session?.Credentials?.Password ?? string.Empty)
				.Build();
		}

		/// <summary>
		/// Same conversion as the browse handler's getFields. Null posted values give the empty
		/// collection; otherwise the pairs go through a NameValueCollection into the metadata
		/// factory.
		/// </summary>
		private async Task<IMetadataCollection> getFields(string pageId, Dictionary<string, string> requestFields, CancellationToken ct) {
			if (requestFields == null) {
				return MetadataCollection.Empty;
			}
			
			// Get metadata for the page
			var fields = _fieldLocator.GetFields(pageId);
			var data = new System.Collections.Specialized.NameValueCollection();

			foreach (var requestField in requestFields) {
				data.Add(requestField.Key, requestField.Value);
			}
			
			return await _metadataFactory.From(data, fields, ct, true);
		}

		private static IntegrationSearchTypes buildModel(IEnumerable<SearchType> types) {
			return new IntegrationSearchTypes(types);
		}

		/// <summary>
		/// Wraps the filter together with the client authorisation looked up by the field's
		/// integration id and the overrides from the base class.
		/// </summary>
		private IntegrationOptions getOptions(IntegrationFindField field, IFilterContext filter) {
			return new IntegrationOptions(filter, getClientAuthorization(field.IntegrationId), getOverrides());
		}

	}
}
