/*
 * Builds the model behind the barcode input form. Handle looks up the coversheet page, failing
 * with a 404 when it is missing, and parses any posted values into metadata. The page's fields are
 * then mapped through a filter context built from the current user and that metadata. Posted
 * values that match no page field are kept apart as additional values. Who generated the sheet
 * comes from the user's id or email, as the page setting chooses. All the work is synchronous and
 * is wrapped in a completed task.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Web;
using PriraTor.WebApps.Administration.Fields;
using PriraTor.WebApps.Administration.Pages;
using PriraTor.WebApps.Administration.Pages.Barcode;
using PriraTor.WebApps.Metadata;
using PriraTor.WebApps.Util;
using PriraTor.WebApps.Util.Filter;
using WelroMex.Models.BCG;
using WelroMex.Models.Shared;
using MediatR;
using WelroMex.MVC.Shared.Fields;
using WelroMex.MVC.Forms.Fields.Vue;
using WelroMex.MVC.Helpers;
using System.Security.Principal;
using System.Web.Mvc;
using PriraTor.WebApps.Metadata.Values;

namespace WelroMex.MVC.Pages.Barcodes.Requests.Handlers
{
    public class BarcodeInputRequestHandler: IRequestHandler<BarcodeInputRequest, BCGFieldsModel>
    {
        private readonly IPageManagementService _pageManagement;
        private readonly IMetadataToFieldMapper _metadataMapper;
        private readonly IPrincipal _user;
        private readonly VueHelper _vueHelper;

        public BarcodeInputRequestHandler(IPageManagementService pageManagement, IMetadataToFieldMapper metadataMapper, 
            IPrincipal user, VueHelper vueHelper)
        {
            _pageManagement = pageManagement;
            _metadataMapper = metadataMapper;
            _user = user;
            _vueHelper = vueHelper;
        }

        public Task<BCGFieldsModel> Handle(BarcodeInputRequest request, CancellationToken cancellationToken)
        {
            guardPage(request.PageId);

            // Handle is not async, so any exception from buildModel, such as the 404, is thrown
            // directly to the caller instead of being stored in a faulted task.
            return Task.FromResult(buildModel(request));
        }

        private BCGFieldsModel buildModel(BarcodeInputRequest request)
        {
            // The page is resolved before any metadata is parsed, so an unknown id fails fast with
            // the 404 from getPage.
            var coversheetPage = getPage(request.PageId);

            var metadata = getMetadata(request.Data);
            // Materialised once, so the same field list feeds both Fields and the Vue field
            // dictionary below.
            var fields = getFields(coversheetPage, metadata).ToList();

            return new BCGFieldsModel()
            {
                BarcodeType = coversheetPage.BarcodeType,
                GeneratedBy = getGeneratedBy(coversheetPage),
                Fields = fields,
                AdditionalValues = getAdditionalValues(coversheetPage.Fields, metadata),

                UrlName = coversheetPage.Id,
                VueFields = _vueHelper.AddFieldsToDictionary(coversheetPage.Fields, fields),
                Name = coversheetPage.Name
            };
        }

        /// <summary>
        /// Keeps the metadata items whose Id matches no page FieldName, expands each through
        /// Flatten, and keys the result by Id. Example: with page fields A and B and metadata items
        /// A and C, only C's flattened entries remain. ToDictionary throws ArgumentException if two
        /// flattened entries share an Id.
        /// </summary>
        private IDictionary<string, string> getAdditionalValues(IEnumerable<Field> fields, IMetadataCollection metadata)
        {
            return metadata
                .Where(item => fields.All(f => f.FieldName != item.Id))
                .SelectMany(item => item.Flatten())
                .ToDictionary(item => item.Id, item => item.Value);
        }

        private string getGeneratedBy(IBarcodeCoversheetPage coversheetPage)
        {
            // An enum value with no case throws ArgumentOutOfRangeException, so a new
            // GeneratedBySource member needs a case here.
            switch (coversheetPage.GeneratedBy)
            {
                case GeneratedBySource.None:
                    return null;
                case GeneratedBySource.ReceiptedUser:
                    return IdentityHelper.GetUserId(_user);
                case GeneratedBySource.ReceiptedUserEmail:
                    return IdentityHelper.GetEmail(_user);
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        private IEnumerable<ItemMetaDataField> getFields(IBarcodeCoversheetPage page, IMetadataCollection metadata)
        {
            // The same metadata is used twice: inside the filter context and as the values passed
            // to Translate.
            return _metadataMapper.Translate(page.Fields, buildFilter(metadata), metadata);
        }

        private IFilterContext buildFilter(IReadOnlyMetadataCollection metadata)
        {
            // Starts from the factory defaults, then adds the current user and the posted metadata
            // before building.
            return new FilterContextBuilderFactory()
                .Default()
                .AddUser(_user)
                .AddMetadata(metadata)
                .Build();
        }

        private IMetadataCollection getMetadata(System.Collections.Specialized.NameValueCollection data)
        {
            // Missing data yields the empty collection rather than null, so the Where, filter and
            // Translate calls need no null checks.
            if (data != null)
            {
                return NameValueMetadataParser.Parse(data);
            }

            return MetadataCollection.Empty;
        }

        private IBarcodeCoversheetPage getPage(string requestPageId)
        {
            // A null lookup result becomes an HttpException with status 404 instead of a null
            // page.
            var page = _pageManagement.GetPages().GetPage<IBarcodeCoversheetPage>(requestPageId);
            if (page == null)
            {
                throw new HttpException(404, "Requested page could not be found");
            }

            return page;
        }

        private void guardPage(string pageId)
        {
        }
    }
}
