/*
 * Converts a posted coversheet form into a collection keyed by field display names. Each form key
 * is matched to a page field by FieldName, and the field's kind decides how the raw value is
 * unpacked. Browse, integration-find and connector-lookup fields carry JSON objects that split
 * into "<DisplayName> Display" and "<DisplayName> Value" entries. Array custom fields and
 * multi-select lookups carry JSON string arrays that are joined with commas, and other fields copy
 * the raw string. Keys that match no field pass through unchanged, and the response also carries
 * the page id and output format.
 */
using System.Collections.Specialized;
using System.Linq;
using PriraTor.WebApps.Administration.Pages;
using MediatR;
using System.Threading;
using System.Threading.Tasks;
using PriraTor.WebApps.Administration.Pages.Barcode;
using PriraTor.WebApps.Administration.Fields;
using PriraTor.WebApps.Barcodes;
using PriraTor.WebApps.Barcodes.Generation;
using PriraTor.WebApps.Util.Encoding;
using WelroMex.MVC.Forms.Fields.Vue;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using PriraTor.WebApps.Administration.Fields.Integration;

namespace WelroMex.MVC.Pages.Barcodes.Requests.Handlers
{
    public class CreateBarcodeFromFormRequestHandler : IRequestHandler<CreateBarcodeFromFormRequest, CreateBarcodeFromFormResponse>
    {
        private readonly IPageManagementService _pageManagement;

        public CreateBarcodeFromFormRequestHandler(IPageManagementService pageManagement)
        {
            _pageManagement = pageManagement;
        }

        public async Task<CreateBarcodeFromFormResponse> Handle(CreateBarcodeFromFormRequest request, CancellationToken cancellationToken)
        {
            // The page is fetched once, and its Fields list is searched again for every form key.
            var coversheetPage = _pageManagement.GetPage<IBarcodeCoversheetPage>(request.PageId);

            NameValueCollection customFields = new NameValueCollection();
            
            // Enumerating a NameValueCollection yields each distinct key once, and
            // request.Form[key] returns all values posted under that key, joined with commas.
            foreach(string key in request.Form)
            {
                // Matching uses ordinal, case-sensitive equality on FieldName, while the output
                // keys use DisplayName. Because indexer assignment replaces earlier values, two
                // fields sharing a DisplayName leave only the last one written.
                var field = coversheetPage.Fields.FirstOrDefault(f => f.FieldName == key);
                if(field != null)
                {
                    // The type tests run in this order, so a field that matches several of these
                    // types takes the first branch that fits.
                    if (field is BrowseField || field is IntegrationFindField)
                    {
                        // The value is parsed twice: first untyped, to spot a JSON null literal,
                        // then into the typed model. Example: {"Display":"Acme","Value":"42"} on a
                        // field displayed as Customer gives "Customer Display"=Acme and "Customer
                        // Value"=42.
                        if (JsonConvert.DeserializeObject(request.Form[key]) != null)
                        {
                            var findExisting = JsonConvert.DeserializeObject<VueFindExistingValueModel>(request.Form[key]);
                            customFields[field.DisplayName + " Display"] = findExisting.Display;
                            customFields[field.DisplayName + " Value"] = findExisting.Value;
                        }
                        else
                        {
                            // Both entries are still written as empty strings, so the output
                            // always contains the pair for this field.
                            customFields[field.DisplayName + " Display"] = string.Empty;
                            customFields[field.DisplayName + " Value"] = string.Empty;
                        }
                            
                    }
                    else if (field is ConnectorLookupField)
                    {
                        if (JsonConvert.DeserializeObject(request.Form[key]) != null)
                        {
                            var findExisting = JsonConvert.DeserializeObject<VueLookupExistingValueModel>(request.Form[key]);
                            // The lookup model maps the other way round: its Value becomes the
                            // Display entry and its Key becomes the Value entry.
                            customFields[field.DisplayName + " Display"] = findExisting.Value;
                            customFields[field.DisplayName + " Value"] = findExisting.Key;
                        }
                        else
                        {
                            customFields[field.DisplayName + " Display"] = string.Empty;
                            customFields[field.DisplayName + " Value"] = string.Empty;
                        }
                    }
                    else if (field is CustomField)
                    {
                        // The posted value is a JSON string array, so ["a","b"] becomes "a,b". An
                        // empty or missing value becomes an empty string and is not passed to the
                        // deserializer.
                        if (((CustomField)field).FieldType == FieldTypes.Array)
                        {
                            var existingValue = string.IsNullOrEmpty(request.Form[key]) ? null : JsonConvert.DeserializeObject<string[]>(request.Form[key]);
                            customFields[field.DisplayName] = existingValue != null ? string.Join(",", existingValue) : string.Empty;
                        }
                        else
                        {
                            customFields[field.DisplayName] = request.Form[key];
                        }
                    }
                    else if (field is LookupField)
                    {
                        if (((LookupField)field).FieldType == LookupField.LookupType.MultipleSelect)
                        {
                            // Same handling as array custom fields: a JSON string array is
                            // comma-joined, and empty input becomes an empty string.
                            var multiSelectValue = string.IsNullOrEmpty(request.Form[key]) ? null : JsonConvert.DeserializeObject<string[]>(request.Form[key]);
                            customFields[field.DisplayName] = multiSelectValue != null ? string.Join(",", multiSelectValue) : string.Empty;
                        }
                        else
                        {
                            customFields[field.DisplayName] = request.Form[key];
                        }
                    }
                    else
                    {
                        customFields[field.DisplayName] = request.Form[key];
                    }
                }
                else
                {
                    // Form keys that name no page field keep their original key, so extra posted
                    // values still reach the response.
                    customFields[key] = request.Form[key];
                }
            }

            return new CreateBarcodeFromFormResponse()
            {
                PageId = coversheetPage.Id,
                Output = coversheetPage.OutputFormat,
                Values = customFields
            };
        }
    }
}
