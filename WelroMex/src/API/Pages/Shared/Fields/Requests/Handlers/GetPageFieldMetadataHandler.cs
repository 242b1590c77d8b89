/*
 * Answers a MediatR request for the metadata shape of a page's fields. The page is looked up by id
 * among all pages. Only fielded pages of the two handled kinds continue, and each is checked for
 * view permission for the current thread principal; anything else gets HTTP 404. Every field is
 * then mapped to a single, collection or object metadata definition, and display-only and
 * unmatched fields are dropped.
 */
using PriraTor.WebApps.Administration.Fields;
using PriraTor.WebApps.Authorization;
using PriraTor.WebApps.Authorization.Contracts.Pages.Forms;
using PriraTor.WebApps.Authorization.Contracts.Pages.Indexing;
using PriraTor.WebApps.Util.Enumerable;
using WelroMex.API.Pages.Shared.Fields.Models;
using WelroMex.Pages;
using MediatR;
using Serilog;
using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using System.Web.Http;
using PriraTor.WebApps.Administration.Infrastructure.Models.Pages.Forms;
using PriraTor.WebApps.Administration.Infrastructure.Models.Pages;
using PriraTor.WebApps.Administration.Infrastructure.Pages;
using PriraTor.WebApps.Administration.Fields.Integration;
using WelroMex.MVC.Shared.Fields;

namespace WelroMex.API.Pages.Shared.Fields.Requests.Handlers {
	public class GetPageFieldMetadataHandler : IRequestHandler<GetPageFieldMetadata, MetadataDefinition[]> {
		private readonly IPageService _pageService;
		private readonly IPermissionsService _permissionService;
		private readonly ILogger _logger = Log.ForContext<GetPageFieldMetadataHandler>();

		public GetPageFieldMetadataHandler(IPageService pageService, IPermissionsService permissionService) {
			_pageService = pageService;
			_permissionService = permissionService;
		}

		/// <summary>
		/// Runs synchronously and returns the array in a completed task. The cancellation token is
		/// not used.
		/// </summary>
		public Task<MetadataDefinition[]> Handle(GetPageFieldMetadata request, CancellationToken cancellationToken) {
			_logger.Debug("Attempting to get page {pageId}", request.PageId);
			// Loads the whole page list and takes the first id match. If no page matches, page is
			// null, which fails the IFieldedPage test below and leads to 404.
			var page = _pageService.GetPages().FirstOrDefault(p => p.Id == request.PageId);

			if (!(page is IFieldedPage fieldedPage)) {
				throw new HttpResponseException(new HttpResponseMessage(HttpStatusCode.NotFound) {
					ReasonPhrase = "Page " + request.PageId + " could not be found"
				});
			}

			// A fielded page that is neither kind gets the same 404 response as a missing page.
			if (fieldedPage is RIAPage riaPage) {
				guard(riaPage);
			} else if (fieldedPage is DFAPage dfaPage) {
				guard(dfaPage);
			} else {
				throw new HttpResponseException(new HttpResponseMessage(HttpStatusCode.NotFound) {
					ReasonPhrase = "Page " + request.PageId + " could not be found"
				});
			}

			_logger.Debug("Mapping fields to metadata definition");
			return Task.FromResult(getFieldModel(fieldedPage));
		}

		/// <summary>
		/// Checks the page's forms resource. A denied check throws UnauthorizedAccessException
		/// rather than returning an HTTP response, and the principal is logged at Information level
		/// on every call.
		/// </summary>
		private void guard(DFAPage page) {
			_logger.Debug("Checking page permissions for user");
			_logger.Information("User: {user}", Thread.CurrentPrincipal);
			// Page must be readable by user
			if (!_permissionService.Authorize(Thread.CurrentPrincipal, FormsResource.ForPage(page.Id), "http://webapps.prirator.com/authorization/operations/forms/page#view")) {
				throw new UnauthorizedAccessException("Failed to access page");
			}
		}

		/// <summary>
		/// Same check as the forms guard, but against the page's indexing resource and its indexing
		/// view operation.
		/// </summary>
		private void guard(RIAPage page) {
			_logger.Debug("Checking page permissions for user");
			_logger.Information("User: {user}", Thread.CurrentPrincipal);
			if (!_permissionService.Authorize(Thread.CurrentPrincipal, IndexingResource.ForPage(page.Id), "http://webapps.prirator.com/authorization/operations/indexing/page#view")) {
				throw new UnauthorizedAccessException("Failed to access page");				
			}
		}

		/// <summary>
		/// Maps each top-level field and removes nulls, so fields that produce no definition never
		/// appear in the array.
		/// </summary>
		private MetadataDefinition[] getFieldModel(IFieldedPage page) {
			return page.Fields
				.Select(createFieldModel)
				.NonNull()
				.ToArray();
		}

		/// <summary>
		/// Cases are checked in order and the first matching type pattern wins. Single-value kinds
		/// become a SingleMetadataDefinition named after the field. Multi-value kinds become a
		/// CollectionMetadataDefinition whose member is a single definition with id value. Unknown
		/// custom or lookup field types throw ArgumentOutOfRangeException.
		/// </summary>
		private MetadataDefinition createFieldModel(Field arg) {
			switch (arg) {
				case CustomField custom:
					switch (custom.FieldType) {
						case FieldTypes.TextBox:
						case FieldTypes.DropDown:
						case FieldTypes.Radio:
						case FieldTypes.Date:
						case FieldTypes.TextArea:
						case FieldTypes.ReadOnly:
						case FieldTypes.Number:
							return new SingleMetadataDefinition {
								Id = custom.FieldName
							};
						case FieldTypes.Checkbox:
						case FieldTypes.MultiSelect:
						case FieldTypes.Array:
							return new CollectionMetadataDefinition {
								Id = custom.FieldName,
								Member = new SingleMetadataDefinition {
									Id = "value"
								}
							};
						default:
							throw new ArgumentOutOfRangeException();
					}
				// Existing fields produce no definition, so they are dropped just like display
				// fields.
				case ExistingField _:
					return null;
				// Grid fields are mapped recursively: each column goes through this same method,
				// nulls are removed, and the results become members of an object with id value.
				// For example, a grid with a text box column and an image column yields a
				// collection whose object member holds a single definition for the text box column
				// only.
				case GridField gridField:
					return new CollectionMetadataDefinition {
						Id = gridField.FieldName,
						Member = new ObjectMetadataDefinition {
							Id = "value",
							Members = gridField.Columns
								.Select(createFieldModel)
								.NonNull()
								.ToArray()
						}
					};
				case ImageField imageField:
				case HtmlField htmlField:
					return null; // display field
				case BrowseField browse:
					return new SingleMetadataDefinition {
						Id = browse.FieldName
					};
				case ConnectorLookupField integration:
					return new SingleMetadataDefinition {
						Id = integration.FieldName
					};
				case ConnectorSearchField integration:
					return new SingleMetadataDefinition {
						Id = integration.FieldName
					};
				case LookupField lookupField:
					switch (lookupField.FieldType) {
						case LookupField.LookupType.TextBox:
						case LookupField.LookupType.DropDown:
						case LookupField.LookupType.RadioButton:
							return new SingleMetadataDefinition {
								Id = lookupField.FieldName
							};
						case LookupField.LookupType.CheckBox:
						case LookupField.LookupType.MultipleSelect:
							return new CollectionMetadataDefinition {
								Id = lookupField.FieldName,
								Member = new SingleMetadataDefinition {
									Id = "value"
								}
							};
						default:
							throw new ArgumentOutOfRangeException();
					}
				// Reached only by fields that matched none of the earlier cases.
				case IntegrationFindField _:
					return new SingleMetadataDefinition {
						Id = arg.FieldName
					};
				// Any other field class yields null and is left out of the result.
				default:
					return null;
			}
		}

	}
}
