using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Data;
using System.Drawing;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.Principal;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Web;
using System.Web.Helpers;
using System.Web.Hosting;
using System.Web.Mvc;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Xml;
using System.Xml.Linq;
using System.Xml.XPath;
using Aspose.BarCode.Generation;
using WelroMex.Controllers;
using WelroMex.Models;
using WelroMex.Models.Authentication;
using WelroMex.Models.Settings;
using WelroMex.Models.Settings.AppPages;
using WelroMex.Models.Settings.Fields;
using WelroMex.Models.Shared;
using WelroMex.MVC.Partial.Models;
using WelroMex.Types.Helpers;
using WelroMex.Util.Filter.Configuration;
using WelroMex.Util.Filter.Data;
using WelroMex.Util.Filter.Runtime;
using LicenseLibrary;
using Microsoft.AspNet.Identity;
using NLog;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace WelroMex
{
    /// <summary>
    /// Mostly static members; IsFileLocked is the only instance method, so it alone needs a Helpers
    /// object.
    /// </summary>
    public class Helpers
    {
        /// <summary>
        /// Name of the subfolder created under a page's rejected or exception directory, which
        /// GetEwaFolderPath appends for PathTypes.ExceptionedArchive.
        /// </summary>
        public const string EwaExceptionArchiveName = "EWA-ExceptionArchive";
        /// <summary>
        /// Virtual path of the bundled logo; GetLogoPath falls back to it when no customised logo
        /// file exists.
        /// </summary>
        public const string LogoPath = "~/Content/logo.png";

        /// <summary>
        /// Virtual path of an optional replacement logo under App_Data; when this file exists
        /// GetLogoPath returns it instead of LogoPath.
        /// </summary>
        public const string CustomLogoPath = "~/App_Data/Customisation/logo.png";

        /// <summary>
        /// Virtual path of an optional customisation stylesheet kept under App_Data beside the
        /// custom logo.
        /// </summary>
        public const string CustomCssPath = "~/App_Data/Customisation/custom.css";

        /// <summary>
        /// Holds five Aspose symbologies; as a public static list it is one instance shared by
        /// every request in the application domain.
        /// </summary>
        public static List<Aspose.BarCode.Generation.SymbologyEncodeType> SupportedBarcodeTypes =
            new List<Aspose.BarCode.Generation.SymbologyEncodeType>
            {
                EncodeTypes.Code39Standard,
                EncodeTypes.Code128,
                EncodeTypes.DataMatrix,
                EncodeTypes.Pdf417,
                EncodeTypes.QR
            };

        /// <summary>
        /// Maps both virtual paths to physical ones on every call, so a custom logo dropped into
        /// App_Data takes effect without a restart.
        /// </summary>
        public static string GetLogoPath()
        {
            var logoPath = HostingEnvironment.MapPath(LogoPath);
            if (System.IO.File.Exists(HostingEnvironment.MapPath(CustomLogoPath))) logoPath = HostingEnvironment.MapPath(CustomLogoPath);
            return logoPath;
        }

        /// <summary>
        /// Needs both a valid license result and a module entry whose Name matches exactly
        /// (case-sensitive ordinal Equals) and that is Enabled; an invalid license returns false
        /// without looking at the module list.
        /// </summary>
        public static bool LicensedToUseModule(string module)
        {
            if (Startup.LicenseData.Result.IsValid)
            {
                // is it in the list of licensed modules?
                foreach (var licenseModule in Startup.LicenseData.License.LicensedModules)
                    if (module.Equals(licenseModule.Name) && licenseModule.Enabled)
                        return true;

                // not in list, it's not licensed to view
                return false;
            }

            return false;
        }


        /// <summary>
        /// Produces URL-safe Base64 through HttpServerUtility.UrlTokenEncode, which swaps '+' and
        /// '/' for '-' and '_' and replaces '=' padding with a trailing digit counting it; null is
        /// treated as an empty string. GetMenuItemForAppPage uses it to put e-mail addresses into
        /// the folderid route value.
        /// </summary>
        public static string Base64Encode(string str)
        {
            if (str == null) str = "";

            return HttpServerUtility.UrlTokenEncode(Encoding.UTF8.GetBytes(str));
        }

        /// <summary>
        /// Delegates to IPrincipal.IsInRole with a fixed role identifier, so the answer depends on
        /// the roles placed on the principal at sign-in.
        /// </summary>
        public static bool IsUserAdmin(IPrincipal user)
        {
            // return true if user is admin in the group
            return user.IsInRole("http://ewa.prirator.com.au/security/roles/administrator");
        }

        /// <summary>
        /// Access is granted only when the folder name equals the user's e-mail address exactly
        /// (ordinal, case-sensitive); a null e-mail never matches a non-null folder.
        /// </summary>
        public static bool DoesUserHaveAccessToFolder(string username, string folder)
        {
            // get the email for the user (from AD)
            if (GetEmailAdressForUser(username) == folder) return true;
            return false;
        }

        /// <summary>
        /// Inverse of Base64Encode. UrlTokenDecode yields null for malformed input, and in that
        /// case the original string comes back unchanged, so a plain folder name passes through as
        /// if it were already decoded.
        /// </summary>
        public static string Base64Decode(string str)
        {
            if (str == null) str = "";

            var data = HttpServerUtility.UrlTokenDecode(str);
            // if returned null (bad base64 string), return original string
            if (data == null) return str;
            return Encoding.UTF8.GetString(data);
        }

        /// <summary>
        /// Plain string comparison, so callers must lower-case the extension first
        /// (GetThumbnailForFile does); ".jpeg" and upper-case forms are not recognised.
        /// </summary>
        public static bool IsImage(string ext)
        {
            return ext == ".gif" || ext == ".jpg" || ext == ".png" || ext == ".bmp";
        }

        /// <summary>
        /// Reads FileInfo/FileName from a sidecar XML; if that element is missing,
        /// XPathSelectElement returns null and reading Value throws NullReferenceException.
        /// </summary>
        public static string GetRoutedFileName(string metadataPath)
        {
            var doc = XDocument.Load(metadataPath);
            return doc.XPathSelectElement("/EWA-File/FileInfo/FileName").Value;
        }

        /// <summary>
        /// Builds a read-only field list from the sidecar of a rejected file: every FileInfo child
        /// comes first, then every MetaData child, with the page configuration supplying labels and
        /// edit rights for the metadata entries. A missing sidecar yields an empty list.
        /// </summary>
        public static List<ItemMetaDataField> GetMetaDataFieldsForRejectedFile(string filePath, AppPage pageBase)
        {
            var fields = new List<ItemMetaDataField>();
            // The sidecar sits next to the file with its extension swapped, e.g. "scan01.pdf"
            // pairs with "scan01.xml".
            var metaDataXmlPath = Path.ChangeExtension(filePath, ".xml");
            if (System.IO.File.Exists(metaDataXmlPath))
            {
                var mydoc = new XPathDocument(metaDataXmlPath);
                var nav = mydoc.CreateNavigator();

                // start with FileInfo
                var fileInfoNodes = nav.Select("/EWA-File/FileInfo/*");
                var metaDataNodes = nav.Select("/EWA-File/MetaData/*");

                // FileInfo entries use the raw element name as both label and field name and can
                // never be edited.
                foreach (XPathNavigator fileInfoNode in fileInfoNodes)
                {
                    var fileInfoField = new ItemMetaDataField();
                    fileInfoField.DisplayName = fileInfoNode.Name;
                    fileInfoField.FieldName = fileInfoNode.Name;
                    fileInfoField.SelectedValue = fileInfoNode.Value;
                    fileInfoField.CanEdit = false;
                    fields.Add(fileInfoField);
                }

                // Metadata entries also start read-only; only a matching ExistingField on the page
                // can make them editable below.
                foreach (XPathNavigator metaDataNode in metaDataNodes)
                {
                    var metaDataField = new ItemMetaDataField();
                    metaDataField.DisplayName = metaDataNode.Name;
                    metaDataField.FieldName = metaDataNode.Name;
                    metaDataField.SelectedValue = metaDataNode.Value;
                    metaDataField.CanEdit = false;

                    // if it exists on a page configure, use that display name instead
                    // take in account the actual pages configuration (could have changed since last usage)
                    var configuredFields = new List<Field>();
                    // Only FAA and RIA pages carry a Fields list here; for any other page type the
                    // list stays empty and the raw element names remain as labels.
                    if (pageBase is FAAPage) configuredFields = ((FAAPage)pageBase).Fields;
                    if (pageBase is RIAPage) configuredFields = ((RIAPage)pageBase).Fields;

                    // check for names and readonly 
                    foreach (var exisitingField in configuredFields.OfType<ExistingField>())
                        if (exisitingField.FieldName == metaDataNode.Name)
                        {
                            // If several ExistingField entries share the node name, the last one
                            // in configuration order wins, because each match overwrites the
                            // previous values.
                            metaDataField.DisplayName = exisitingField.DisplayName;
                            metaDataField.CanEdit = exisitingField.CanEdit;
                            metaDataField.ShowInSummary = exisitingField.ShowInSummary;
                        }

                    foreach (var customField in configuredFields.OfType<CustomField>())
                        if (customField.FieldName == metaDataNode.Name)
                            metaDataField.DisplayName = customField.FieldName;

                    foreach (var gridField in configuredFields.OfType<GridField>())
                        if (gridField.FieldName == metaDataNode.Name)
                            metaDataField.DisplayName = gridField.FieldName;

                    // Each metadata node yields exactly one entry, even when no configured field
                    // matched it.
                    fields.Add(metaDataField);
                }
            }

            return fields;
        }

        /// <summary>
        /// Merges values read from the sidecar (normally the output of GetMetaDataFromXmlFile) into
        /// the page's field list in place: known fields take the XML value, and unknown names are
        /// appended as read-only XML fields. NameValueCollection joins repeated keys with commas,
        /// so a name that appeared twice in the XML arrives as "a,b".
        /// </summary>
        public static void CombineConfiguredFieldsWithXmlMetaDataFields(
            List<ItemMetaDataField> pageFieldList,
            NameValueCollection xmlMetaDataFields)
        {
            // combine the pages configured fields with the xmlData fields
            foreach (string xmlItem in xmlMetaDataFields)
            {
                // Check to see if xmlMetaDataFields[xmlItem] is in the page configured fields list
                var existingField = pageFieldList.FirstOrDefault(f => f.FieldName == xmlItem);
                // Matching is by exact FieldName; only the first field with that name is updated.
                if (existingField != null)
                {
                    // Yes, replace the value in the page field with the one in pendingMetaData
                    existingField.SelectedValue = xmlMetaDataFields[xmlItem];

                    // For grid fields the value is the JSON that GetMetaDataFromXmlFile made with
                    // JsonConvert.SerializeXmlNode, so DeserializeXmlNode rebuilds the grid
                    // element and its GridRow children.
                    if (existingField.FieldType == FieldTypes.GridView)
                    {
                        // Each row becomes a full copy of the column definitions with
                        // SelectedValue filled from the XML cell of the same name.
                        var gridRows = new List<ItemMetaDataField[]>();
                        // Check to see if this is a grid view and deserialise it
                        var jsonNodes = JsonConvert.DeserializeXmlNode(existingField.SelectedValue);
                        // the first child should have the GridRow nodes
                        foreach (XmlElement rowNode in jsonNodes.FirstChild.ChildNodes)
                        {
                            // convert the columns to a list, so can make a deep copy (as is never to use these object again after reading from session)
                            var rowFields =
                                JsonConvert.DeserializeObject<List<ItemMetaDataField>>(
                                    JsonConvert.SerializeObject(existingField.Columns.ToList()));

                            // The cells of one GridRow are matched by element name to the copied
                            // columns.
                            foreach (XmlElement rowField in rowNode.ChildNodes)
                            {
                                //get matching field from the grid row field list
                                var existingRowField = rowFields.FirstOrDefault(dataField => dataField.FieldName == rowField.Name);
                                // Cells with no configured column are dropped, and configured
                                // columns missing from the row keep whatever SelectedValue the
                                // column definition already had.
                                if (existingRowField != null)
                                {
                                    existingRowField.SelectedValue = rowField.InnerText;
                                }
                            }

                            gridRows.Add(rowFields.ToArray());
                        }

                        // GridRows is replaced wholesale, so rows built by an earlier call do not
                        // survive a second merge.
                        existingField.GridRows = gridRows.ToArray();
                    }
                }
                else
                {
                    // No, add it to the list as a xml field type.
                    var xmlField = new ItemMetaDataField();
                    xmlField.FieldName = xmlItem;
                    xmlField.SelectedValue = xmlMetaDataFields[xmlItem];
                    // Marking the field as ExistingFromXML lets later code tell sidecar-only
                    // values apart from configured fields.
                    xmlField.FieldType = FieldTypes.ExistingFromXML;
                    pageFieldList.Add(xmlField);
                }
            }
        }

        /// <summary>
        /// Runs every configured lookup query except connector drop-downs, which are resolved
        /// elsewhere, and stores the formatted result in FieldValue of the matching page field and
        /// of matching grid cells. It mutates pageFieldList in place and must run after the XML
        /// values are merged, because those values feed the query placeholders.
        /// </summary>
        public static void ProcessConfiguredLookupFields(List<Field> configuredFields,
            List<ItemMetaDataField> pageFieldList)
        {
            foreach (var lookupField in configuredFields.OfType<LookupField>())
                if (lookupField.FieldType != FieldTypes.ConnectorLookupDropDown)
                {
                    // ToDictionary throws ArgumentException on a repeated FieldName, so names in
                    // pageFieldList must be unique; the dictionary lets {{fields["X"]}}
                    // placeholders in the query see the current selected values.
                    var results = RunLookupAndReturnValues(lookupField, pageFieldList.ToDictionary(x => x.FieldName, x => x.SelectedValue));
                    // look for a match in the page fields and add the result
                    var field = pageFieldList.FirstOrDefault(s => s.FieldName == lookupField.FieldName);
                    // Results use the format of RunLookupAndReturnValues: columns separated by " |
                    // " and rows by ";".
                    if (field != null) field.FieldValue = results;
                }

            // lookup configured grid fields
            foreach (var gridField in configuredFields.OfType<GridField>())
            foreach (var gridLookupField in gridField.Columns.OfType<LookupField>())
                if (gridLookupField.FieldType != FieldTypes.ConnectorLookupDropDown)
                {
                    // Grid-column lookups see only the top-level page values, not values from the
                    // grid row, so one result string is shared by every row.
                    var results =
                        RunLookupAndReturnValues(gridLookupField,
                            pageFieldList.ToDictionary(x => x.FieldName, x => x.SelectedValue));
                    // look for a match in the page fields object
                    foreach (var field in
                             pageFieldList.Where(a => a.FieldType == FieldTypes.GridView))
                    {
                        // the first set of grid values created are actually the column definitions
                        var columnGridField = field.Columns.FirstOrDefault(s => s.FieldName == gridLookupField.FieldName);
                        // The column definition is updated too, so rows copied from it later start
                        // with the lookup result already set.
                        if (columnGridField != null) columnGridField.FieldValue = results;
                        // GridRows is null until CombineConfiguredFieldsWithXmlMetaDataFields has
                        // filled it.
                        if (field.GridRows != null)
                        {
                            foreach (var rowGridFields in field.GridRows)
                            {
                                var existingGridField =
                                    rowGridFields.FirstOrDefault(s => s.FieldName == gridLookupField.FieldName);
                                // Every row of every GridView field with a column of this name
                                // gets the same result string.
                                if (existingGridField != null) existingGridField.FieldValue = results;
                            }
                        }
                    }
                }
        }

        /// <summary>
        /// Preselects the move-to target whose configured location contains the pending directory,
        /// compared case-insensitively as a substring. If several locations match, the last one in
        /// the list wins.
        /// </summary>
        public static void PopulateSelectedValuesForMoveFileToFields(List<ItemMetaDataField> pageFieldList,
            string selectedPagePendingDir)
        {
            foreach (var moveFileField in pageFieldList.Where(m => m.FieldType == FieldTypes.MoveFileTo))
            foreach (var moveFileLocation in moveFileField.Locations)
                if (moveFileLocation.Location.ToLower().Contains(selectedPagePendingDir.ToLower()))
                    moveFileField.SelectedValue = moveFileLocation.Name;
        }

        /// <summary>
        /// Runs the lookup's query synchronously through a SqlDataSource and flattens the result
        /// into one string. For rows (1, "Bob") and (2, "Ann") the result is "1 | Bob;2 | Ann".
        /// Rows whose cells are all blank are left out.
        /// </summary>
        public static string RunLookupAndReturnValues(LookupField lookupField, Dictionary<string, string> exisitingValues)
        {
            Logger logger = LogManager.GetLogger("General");
            var results = string.Empty;
            var lookupSource = new SqlDataSource();
            lookupSource.ProviderName = lookupField.ProviderName;
            lookupSource.ConnectionString = lookupField.ConnectionString;
            logger.Debug("Query to run: {0}", lookupField.Query);
            // A null searchValue is passed, so {{searchValue}} placeholders resolve to an empty
            // parameter value; .Result blocks the calling thread until the async placeholder work
            // finishes.
            var resultQuery = ReplacePlaceholdersWithParameters(lookupField.Query, null, exisitingValues, new FilterContextBuilderFactory(), lookupField);

            // The command text now holds provider-specific markers in place of the {{...}}
            // placeholders, and the values travel separately as parameters.
            lookupSource.SelectCommand = resultQuery.Result.Query;
            logger.Debug("Attempting to execute search query: {0}", lookupSource.SelectCommand);
            logger.Debug("Number of parameters: {0}", resultQuery.Result.Parameters.Count);

            // Parameters are added in placeholder order, which matters for ODBC where every marker
            // is a positional "?".
            foreach (var parameter in resultQuery.Result.Parameters)
            {
                lookupSource.SelectParameters.Add(parameter.Name, parameter.Value);
            }
            
            lookupSource.DataBind();
            
            // Select runs the command; a null result leaves results empty, so the method returns
            // an empty string.
            var lookupFieldMetaDatas = (DataView)lookupSource.Select(DataSourceSelectArguments.Empty);
            if (lookupFieldMetaDatas != null)
            {
                var table = lookupFieldMetaDatas.ToTable();
                // iterate through each row
                foreach (DataRow row in table.Rows)
                {
                    var rowResults = string.Empty;
                    // then iterate through each column
                    foreach (DataColumn column in table.Columns)
                    {
                        // Every cell is followed by the separator, e.g. cells 1 and "Bob" give "1
                        // | Bob | ".
                        rowResults = rowResults + row[column] + " | ";
                    }

                    // Removes the three-character trailing " | ", so "1 | Bob | " becomes "1 |
                    // Bob"; a row of two empty cells becomes " | ", which the pattern below treats
                    // as empty.
                    rowResults = rowResults.Substring(0, rowResults.Length - 3);
                    // if the results are just the seperator | with no results
                    if (!Regex.IsMatch(rowResults, "^[|\\s]+$"))
                        // every row they find - add to end of results and separate with a ;
                        results = results + rowResults + ";";
                }
            }

            // trim the last ;
            results = results.TrimEnd(';');
            // Only the single trailing ';' from the last kept row is removed.
            return results;
        }

        /// <summary>
        /// Same query pipeline as RunLookupAndReturnValues, but it passes the user's search text
        /// into {{searchValue}} and returns the raw rows, or an empty DataTable when Select returns
        /// null.
        /// </summary>
        public static DataTable RunLookupAndReturnValuesAsTable(LookupField lookupField, string searchValue, Dictionary<string, string> exisitingValues)
        {
            Logger logger = LogManager.GetLogger("General");
            var resultTable = new DataTable();
            var lookupSource = new SqlDataSource();
            lookupSource.ProviderName = lookupField.ProviderName;
            lookupSource.ConnectionString = lookupField.ConnectionString;
            logger.Debug("Query to run: {0}", lookupField.Query);

            // .Result blocks until the placeholder work finishes.
            var resultQuery = ReplacePlaceholdersWithParameters(lookupField.Query, searchValue, exisitingValues, new FilterContextBuilderFactory(), lookupField);
            
            lookupSource.SelectCommand = resultQuery.Result.Query;
            logger.Debug("Attempting to execute search query: {0}", lookupSource.SelectCommand);
            logger.Debug("Number of parameters: {0}", resultQuery.Result.Parameters.Count);

            foreach (var parameter in resultQuery.Result.Parameters)
            {
                // Parameter values are written to the debug log, including the search text and
                // field values.
                logger.Debug("Adding parameter: {0}:{1}", parameter.Name, parameter.Value);
                lookupSource.SelectParameters.Add(parameter.Name, parameter.Value);
            }

            lookupSource.DataBind();

            var lookupFieldMetaDatas = (DataView)lookupSource.Select(DataSourceSelectArguments.Empty);
            if (lookupFieldMetaDatas != null)
                resultTable = lookupFieldMetaDatas.ToTable();

            return resultTable;
        }

        /// <summary>
        /// Turns a query template into a parameterised command. Each {{...}} placeholder gets a
        /// GUID parameter whose Value starts as the placeholder's own text. The query is then
        /// processed with a context mapping fields and user members to provider markers, and each
        /// parameter value is processed with a context holding the real values. Example for
        /// SqlClient: "WHERE Id = {{fields["Cust"]}}" becomes "WHERE Id = @&lt;guid&gt;", with that
        /// parameter's value resolved from relatedFields["Cust"].
        /// </summary>
        internal static async Task<LookupReplaceResult> ReplacePlaceholdersWithParameters(string query,
            string searchValue, Dictionary<string, string> relatedFields,
            FilterContextBuilderFactory contextBuilder, LookupField lookupField)
        {
            var results = new LookupReplaceResult();

            // Lazy match, so "{{a}} AND {{b}}" yields two placeholders rather than one spanning
            // both.
            var objectFilterPattern = "{{.+?}}";
            // Captures the field key, e.g. {{fields["Customer"]}} or {{fields["Customer"] |
            // upcase}} gives "Customer"; anything after the closing bracket up to "}}" is allowed.
            var fieldsObjectFilterPattern = "{{fields\\[\"([^\\]]+)\"\\][^}]*}}";
            // Same shape as the fields pattern but for {{user["..."]}}, whose values come from the
            // current principal.
            var userObjectFilterPattern = "{{user\\[\"([^\\]]+)\"\\][^}]*}}";
            // Matches {{searchValue}} alone or followed by further text before the closing braces.
            var searchValueFilterPattern = "{{searchValue.+?}}|{{searchValue}}";

            // With no placeholders, or with both searchValue and relatedFields null, the query is
            // returned untouched with no parameters.
            if (Regex.IsMatch(query, objectFilterPattern))
                if (searchValue != null || relatedFields != null)
                {
                    // Holds markers only (the ? or @guid text), used to rewrite the query.
                    var replacementContext = contextBuilder.Empty();

                    // Holds real values, including a user member built from
                    // Thread.CurrentPrincipal, used to resolve each parameter's value.
                    var parametersContext =
                        contextBuilder.Default().AddMember(new UserInfoMember("user", Thread.CurrentPrincipal));

                    // Two parallel "fields" objects: this one maps keys to markers for the query,
                    // and parameterFieldsData maps the same keys to actual values.
                    var fieldsData = new FilterObjectData("fields");
                    var parameterFieldsData = new FilterObjectData("fields");
                    var userData = new FilterObjectData("user");

                    // Remembers the GUID of the first searchValue placeholder only.
                    var searchValueParameter = string.Empty;

                    foreach (var objectPlaceholder in Regex.Matches(query, objectFilterPattern))
                    {
                        // Format "N" gives 32 hex digits with no hyphens, which forms a valid
                        // SqlClient parameter name after "@".
                        var parameterName = Guid.NewGuid().ToString("N");

                        // The raw placeholder text is stored as the value so the same template
                        // syntax can later be resolved against the values context.
                        results.Parameters.Add(new LookupReplaceResult.LookupParameter() { Name = parameterName, Value = objectPlaceholder.ToString() });

                        if (Regex.IsMatch(objectPlaceholder.ToString(), fieldsObjectFilterPattern))
                        {
                            var fieldId = Regex.Match(objectPlaceholder.ToString(), fieldsObjectFilterPattern).Groups[1]
                                .Value;
                            // A key absent from relatedFields gives the default KeyValuePair, and
                            // the field then resolves to an empty string rather than failing.
                            var relatedField = relatedFields.FirstOrDefault(s => s.Key == fieldId);
                            parameterFieldsData.Add(relatedField.Equals(default(KeyValuePair<string, string>))
                                ? new FilterPrimitive<string>(fieldId, string.Empty)
                                : new FilterPrimitive<string>(relatedField.Key, relatedField.Value ?? string.Empty));
                            // The marker is tied to this placeholder's GUID; if the same field
                            // appears twice, the later marker replaces the earlier one under the
                            // same key.
                            fieldsData.Add(new FilterPrimitive<string>(fieldId, GetProviderSpeicifcFilterValue(lookupField, parameterName)));
                        }

                        if (Regex.IsMatch(objectPlaceholder.ToString(), userObjectFilterPattern))
                        {
                            var userParameter =
                                Regex.Match(objectPlaceholder.ToString(), userObjectFilterPattern).Groups[1].Value;
                            // The marker replaces the user placeholder in the query, while its
                            // value is resolved later from the user member of the values context.
                            userData.Add(new FilterPrimitive<string>(userParameter, GetProviderSpeicifcFilterValue(lookupField, parameterName)));
                        }
                        else if (Regex.IsMatch(objectPlaceholder.ToString(), searchValueFilterPattern) &&
                                 string.IsNullOrEmpty(searchValueParameter))
                        {
                            // Only the first searchValue placeholder names the marker, so under
                            // SqlClient every searchValue placeholder renders as that one @guid.
                            searchValueParameter = parameterName;
                        }
                    }

                    replacementContext.AddMember(fieldsData);
                    replacementContext.AddMember(userData);

                    parametersContext.AddMember(parameterFieldsData);

                    // When the query has no searchValue placeholder, the GUID is empty and the
                    // marker collapses to "@" (SqlClient) or "?", which goes unused because
                    // nothing references it.
                    replacementContext.AddMember(new FilterPrimitive<string>("searchValue", GetProviderSpeicifcFilterValue(lookupField, searchValueParameter)));
                    // A null searchValue becomes an empty string, so a searchValue parameter never
                    // carries null.
                    parametersContext.AddMember(new FilterPrimitive<string>("searchValue", searchValue ?? string.Empty));

                    var filter = new FilterHelper(replacementContext.Build());
                    // Rewrites the query text first; parameter values are resolved afterwards
                    // against the separate values context.
                    query = await filter.Process(query);

                    var parameterFilter = new FilterHelper(parametersContext.Build());
                    foreach (var parameter in results.Parameters)
                    {
                        // Each parameter's placeholder text is rendered to its real value, e.g.
                        // {{fields["Cust"]}} becomes the selected customer id.
                        parameter.Value = await parameterFilter.Process(parameter.Value);
                    }
                }
            results.Query = query;
            return results;
        }

        private static string GetProviderSpeicifcFilterValue(LookupField lookupField, string guid)
        {
            switch (lookupField.ProviderName)
            {
                case "System.Data.Odbc":
                    return "?";
                case "System.Data.SqlClient":
                    return string.Concat("@", guid);
                default:
                    return null;
            }
        }

        /// <summary>
        /// Substitutes field values directly into the text instead of creating parameters, for
        /// strings that are not sent as SQL commands. It runs only when givenValues is non-null and
        /// the text contains a {{fields["..."]}} placeholder.
        /// </summary>
        internal static async Task<string> ReplacePlaceholdersInStringWithValues(string query, Dictionary<string, string> givenValues, FilterContextBuilderFactory contextBuilder)
        {
            if (givenValues != null)
            {
                var fieldsObjectFilterPattern = "{{fields\\[\"([^\\]]+)\"\\][^}]*}}";
                if (Regex.IsMatch(query, fieldsObjectFilterPattern))
                {
                    var matches = Regex.Matches(query, fieldsObjectFilterPattern);
                    foreach (Match match in matches)
                        foreach (var pair in givenValues)
                            if (match.Groups[1].Value.Contains(pair.Key))
                            {
                                // A fresh context is built for each (placeholder, key) pair whose
                                // captured name contains the key as a substring, so one key can
                                // match several placeholders and the text may be processed more
                                // than once.
                                var replacementContext = contextBuilder.Default()
                                    .AddMember(new UserInfoMember("user", Thread.CurrentPrincipal));
                                var fieldsData = new FilterObjectData("fields");
                                // Every given value is placed in the context, not only the matched
                                // key, so one pass can resolve all field placeholders; null values
                                // become empty strings.
                                foreach (var values in givenValues)
                                    fieldsData[values.Key] = new FilterPrimitive<string>(values.Key, values.Value ?? string.Empty);
                                replacementContext.AddMember(fieldsData);
                                var filter = new FilterHelper(replacementContext.Build());
                                query = await filter.Process(query);
                            }
                }
            }

            // Returned unchanged when givenValues is null or no placeholder matched.
            return query;
        }

        /// <summary>
        /// Lists the captured key of every {{fields["..."]}} placeholder in order of appearance,
        /// duplicates included; e.g. "{{fields["A"]}}-{{fields["B"]}}" gives ["A", "B"].
        /// </summary>
        public static List<string> GetPlaceholdersInString(string query)
        {
            var possibleReplacements = new List<string>();
            var fieldsObjectFilterPattern = "{{fields\\[\"([^\\]]+)\"\\][^}]*}}";
            if (Regex.IsMatch(query, fieldsObjectFilterPattern))
            {
                var matches = Regex.Matches(query, fieldsObjectFilterPattern);
                foreach (Match match in matches) possibleReplacements.Add(match.Groups[1].Value);
            }

            return possibleReplacements;
        }

        /// <summary>
        /// A path containing ':' is taken to be a physical path (such as one with a drive letter)
        /// and returned as is; anything else is mapped as an application-relative virtual path.
        /// </summary>
        public static string GetFolderPath(string folderPath, Controller controller)
        {
            if (folderPath.Contains(":")) return folderPath;
            return controller.Server.MapPath(folderPath);
        }

        /// <summary>
        /// Builds the navigation entry for a configured page: name and description always, and a
        /// page type plus controller URL chosen by the concrete page class.
        /// </summary>
        public static MenuItemModel GetMenuItemForAppPage(IAppPage pageBase, UrlHelper Url,
            HttpRequestBase Request, IPrincipal User)
        {
            var linkitem = new MenuItemModel();
            linkitem.Name = pageBase.PageName;
            linkitem.Description = pageBase.Description;


            // The type checks are separate ifs, so a class matching more than one check takes the
            // values of the last check it matches.
            if (pageBase is WSAPage)
            {
                linkitem.Page = MenuItemModel.PageType.WSA;
                linkitem.Url = Url.Action("Index", "WSA", new { id = pageBase.UrlName });
            }

            if (pageBase is BCGPage)
            {
                linkitem.Page = MenuItemModel.PageType.BCG;
                linkitem.Url = Url.Action("Index", "BCG", new { id = pageBase.UrlName });
            }

            if (pageBase is FUAPage)
            {
                linkitem.Page = MenuItemModel.PageType.FUA;
                linkitem.Url = Url.Action("Index", "FUA", new { id = pageBase.UrlName });
            }

            if (pageBase is FAAPage)
            {
                linkitem.Page = MenuItemModel.PageType.FAA;
                if (Request.IsAuthenticated)
                {
                    // GetUserId supplies the identity that is resolved to an e-mail address for
                    // FAA and RIA folder links.
                    var email = GetEmailAdressForUser(User.Identity.GetUserId());
                    if (!string.IsNullOrEmpty(email))
                    {
                        // The literal "{Overview}" is compared as a returned address; when it
                        // matches the link goes to the Overview action, and any other address
                        // becomes the folderid of the List action in URL-safe Base64.
                        if (email == "{Overview}")
                            linkitem.Url = Url.Action("Overview", "FAA", new { id = pageBase.UrlName });
                        else
                            linkitem.Url = Url.Action("List", "FAA", new { id = pageBase.UrlName, folderid = Base64Encode(email) });
                    }
                    else
                    {
                        // With no address found, or when the request is anonymous, the link falls
                        // back to the page's Index action.
                        linkitem.Url = Url.Action("Index", "FAA", new { id = pageBase.UrlName });
                    }
                }
                else
                {
                    linkitem.Url = Url.Action("Index", "FAA", new { id = pageBase.UrlName });
                }
            }

            // RIA links follow the same address-based routing as FAA, only with the RIA
            // controller.
            if (pageBase is RIAPage)
            {
                linkitem.Page = MenuItemModel.PageType.RIA;
                if (Request.IsAuthenticated)
                {
                    var email = GetEmailAdressForUser(User.Identity.GetUserId());
                    if (!string.IsNullOrEmpty(email))
                    {
                        if (email == "{Overview}")
                            linkitem.Url = Url.Action("Overview", "RIA", new { id = pageBase.UrlName });
                        else
                            linkitem.Url = Url.Action("List", "RIA", new { id = pageBase.UrlName, folderid = Base64Encode(email) });
                    }
                    else
                    {
                        linkitem.Url = Url.Action("Index", "RIA", new { id = pageBase.UrlName });
                    }
                }
                else
                {
                    linkitem.Url = Url.Action("Index", "RIA", new { id = pageBase.UrlName });
                }
            }

            if (pageBase is CBGPage)
            {
                linkitem.Page = MenuItemModel.PageType.CBG;
                linkitem.Url = Url.Action("Index", "CBG", new { id = pageBase.UrlName });
            }

            if (pageBase is MTFPage)
            {
                linkitem.Page = MenuItemModel.PageType.MTF;
                linkitem.Url = Url.Action("Index", "MTF", new { id = pageBase.UrlName });
            }

            if (pageBase is DFAPage)
            {
                linkitem.Page = MenuItemModel.PageType.DFA;
                // DFA pages link to Generate instead of Index.
                linkitem.Url = Url.Action("Generate", "DFA", new { id = pageBase.UrlName });
            }

            // For a page type not listed here, Page keeps its default and Url stays null.
            return linkitem;
        }

        /// <summary>
        /// Chooses the e-mail source from the configured authentication provider; a new model
        /// object is created for every call, and the None provider returns null.
        /// </summary>
        public static string GetEmailAdressForUser(string userName)
        {
            if (Startup.AppSetting.AuthenticationSettings.Provider == AuthenticationProviders.ActiveDirectory)
                return new AdAuthServerModel().GetEmailAdressForUser(userName);

            if (Startup.AppSetting.AuthenticationSettings.Provider == AuthenticationProviders.LocalUsers)
                return new LocalAuthServerModel(Startup.AppSetting).GetEmailAdressForUser(userName);

            return null;
        }

        /// <summary>
        /// Deletes a file together with its sidecar XML, and then removes the containing folder
        /// when it holds no files. Each deletion is skipped if the file is already gone.
        /// </summary>
        public static void DeleteFileAndXml(string path)
        {
            // Get the folder path and create a fileinfo object
            var fileInfo = new FileInfo(path);


            // Get the meta xml path and delete it
            var metaDataXmlPath = Path.ChangeExtension(fileInfo.FullName, ".xml");
            if (System.IO.File.Exists(metaDataXmlPath))
                System.IO.File.Delete(metaDataXmlPath);


            // Delete the original file
            if (System.IO.File.Exists(fileInfo.FullName))
                System.IO.File.Delete(fileInfo.FullName);

            // lastly, if there is nothing left in the directory - delete it
            var folderPath = fileInfo.Directory;
            // Only files are counted, so a folder that holds subfolders but no files is still
            // passed to Directory.Delete.
            if (folderPath != null && !Directory.EnumerateFiles(folderPath.FullName).Any())
            {
                Directory.Delete(folderPath.FullName);
            }
        }

        /// <summary>
        /// Returns the path unchanged if it is free; otherwise an index is inserted before the
        /// extension, so "C:\out\report.pdf" becomes a search over "C:\out\report_{0}.pdf" whose
        /// first free name might be "report_1.pdf".
        /// </summary>
        public static string NextAvailableFilename(string path)
        {
            // Short-cut if already available
            if (!System.IO.File.Exists(path)) return path;


            // If path has extension then insert the number pattern just before the extension and return next filename
            if (Path.HasExtension(path))
                return GetNextFilename(path.Insert(path.LastIndexOf(Path.GetExtension(path)), "_{0}"));

            // Otherwise just append the pattern to the path and return next filename
            return GetNextFilename(path + "_{0}");
        }

        /// <summary>
        /// Finds a free numbered name with O(log n) existence checks, assuming the taken indices
        /// form an unbroken run from 1. Example with _1, _2 and _3 taken: doubling checks 2
        /// (exists) and then 4 (free), and bisection checks 3 (exists), so "_4" is returned.
        /// </summary>
        private static string GetNextFilename(string path)
        {
            var tmp = string.Format(path, 1);
            // If formatting with 1 changes nothing, the pattern has no {0} placeholder and an
            // index could never vary.
            if (tmp == path) throw new ArgumentException("The pattern must include an index place-holder", "pattern");

            if (!System.IO.File.Exists(tmp))
                return tmp; // short-circuit if no matches

            // Invariant for both loops: index min is taken and index max is free or not yet
            // tested.
            int min = 1, max = 2; // min is inclusive, max is exclusive/untested

            // Doubling: 2, 4, 8, ... until a free index bounds the search.
            while (System.IO.File.Exists(string.Format(path, max)))
            {
                min = max;
                max *= 2;
            }

            // Bisection keeps the invariant until the indices are adjacent, so max is the first
            // free index after the run of taken ones.
            while (max != min + 1)
            {
                var pivot = (max + min) / 2;
                if (System.IO.File.Exists(string.Format(path, pivot)))
                    min = pivot;
                else
                    max = pivot;
            }

            return string.Format(path, max);
        }

        /// <summary>
        /// Builds jQuery unobtrusive validation attributes as one raw string, or an empty string
        /// when the field has neither a mandatory flag nor a regex. A mandatory text box labelled
        /// "Name" with regex ^\d+$ and no message gives: data-val="true" data-val-required="The
        /// Name field is required." data-val-regex="Value does not match regex."
        /// data-val-regex-pattern="^\d+$".
        /// </summary>
        public static string GetValidationAttributes(ItemMetaDataField field)
        {
            if (!field.ValidationMandatory && string.IsNullOrEmpty(field.ValidationRegex))
                return string.Empty;

            var validationAttributes = @"data-val=""true"" ";
            // Checkbox groups get the plain HTML required attribute instead of the
            // data-val-required message.
            if (field.ValidationMandatory)
                if (field.FieldType == FieldTypes.CheckBoxes || field.FieldType == FieldTypes.LookupCheckBoxes)
                    validationAttributes += @"required ";
                else
                    validationAttributes += @"data-val-required=""The " + field.DisplayName + @" field is required."" ";

            // A configured regex message replaces the generic "Value does not match regex." text.
            if (!string.IsNullOrEmpty(field.ValidationRegex))
                if (!string.IsNullOrEmpty(field.ValidationRegexMessage))
                    validationAttributes += @"data-val-regex=""" + field.ValidationRegexMessage +
                                            @""" data-val-regex-pattern=""" + field.ValidationRegex + @"""";
                else
                    validationAttributes += @"data-val-regex=""Value does not match regex."" data-val-regex-pattern=""" +
                                            field.ValidationRegex + @"""";
            // if we just return the attributes, Razor escapes all the quotes 
            return validationAttributes;
        }

        /// <summary>
        /// Returns either a data URI of a thumbnail at most 100x100, or the URL of a file-type
        /// icon. Files over 5,242,880 bytes (5 x 1024 x 1024) or with a non-image extension get the
        /// icon, and any failure while decoding or resizing also falls back to the default icon.
        /// </summary>
        public static string GetThumbnailForFile(UrlHelper urlHelper, string fileName)
        {
            // if file is big, or not an image, just return the image placeholder
            var fileLength = new FileInfo(fileName).Length;
            var ext = Path.GetExtension(fileName);
            // new FileInfo(...).Length throws FileNotFoundException for a missing file before any
            // of these checks run.
            if (fileLength > 5242880 || !IsImage(ext.ToLower()))
            {
                if (ext == ".pdf")
                    return urlHelper.Content("~/Content/images/file-type/pdf.png");
                return urlHelper.Content("~/Content/images/file-type/default.png");
            }

            try
            {
                var thumb = new WebImage(System.IO.File.ReadAllBytes(fileName));
                // Keeps the aspect ratio and does not enlarge images already smaller than 100x100.
                thumb = thumb.Resize(100, 100, true, true);
                return "data:image/png;base64," + Convert.ToBase64String(thumb.GetBytes());
            }
            catch (Exception ex)
            {
                // Only the exception message is logged, not the stack.
                LogManager.GetLogger("General").Error("Error generating thumbnail: {0}", ex.Message);
                return urlHelper.Content("~/Content/images/file-type/default.png");
            }
        }

        /// <summary>
        /// Moves a file, creating the destination folder if needed; a missing source is silently
        /// ignored, and File.Move throws IOException if the destination file already exists.
        /// </summary>
        public static void MoveFileToPath(string SourceFilePath, string DestFilePath)
        {
            Logger log = LogManager.GetLogger("General");
            var DestFolder = Path.GetDirectoryName(DestFilePath);

            if (System.IO.File.Exists(SourceFilePath))
            {
                if (!Directory.Exists(DestFolder)) Directory.CreateDirectory(DestFolder);

                log.Debug("Attempting to move file from {0} to {1}", SourceFilePath, DestFilePath);
                System.IO.File.Move(SourceFilePath, DestFilePath);
            }
        }

        /// <summary>
        /// Creates the parent folder of a file path; failures are logged and swallowed, so callers
        /// learn of a problem only when a later file operation fails.
        /// </summary>
        public static void CreateFolderStructureIfNeeded(string filePath)
        {
            try
            {
                if (!Directory.Exists(Path.GetDirectoryName(filePath)))
                    // Create folder structure if not existing
                    Directory.CreateDirectory(Path.GetDirectoryName(filePath) ?? string.Empty);
            }
            catch (Exception ex)
            {
                LogManager.GetLogger("General").Error(ex);
            }
        }

        public static string GetExistingMetaDataBaseXpath(string filePath, AppPage page)
        {
            // get the supposed meta data path
            var metaDataXmlPath = Path.ChangeExtension(filePath, ".xml");
            // default XPath to read the data from XML
            var baseXpath = "//MetaData/*";
            if (System.IO.File.Exists(metaDataXmlPath))
            {
                var xmlDoc = new XmlDocument();
                xmlDoc.Load(metaDataXmlPath);
                // if it's been read in EWA (EWA-App attribute) - then add 
                if (xmlDoc.SelectSingleNode("/EWA-File/@EWA-App") != null)
                {
                    // The EWA-App attribute is written by CreateEwaXmlDocument, so files this
                    // application has written always use the fixed layout.
                    baseXpath = "/EWA-File/MetaData/*";
                }
                else
                {
                    // else see if the page has a base xpath string set
                    var newBaseXpath = string.Empty;
                    if (page is FAAPage) newBaseXpath = ((FAAPage)page).ExistingFieldsBasePath;
                    if (page is RIAPage) newBaseXpath = ((RIAPage)page).ExistingFieldsBasePath;
                    // Only FAA and RIA pages offer a custom base path.
                    if (!string.IsNullOrEmpty(newBaseXpath)) baseXpath = newBaseXpath;
                }
            }

            return baseXpath;
        }

        /// <summary>
        /// Fills the stored id and display name of connector, browse, find and connector-drop-down
        /// fields from the sidecar, using the display attributes CreateEwaXmlDocument writes. Other
        /// field types are skipped.
        /// </summary>
        public static void GetExistingXmlDataForVueFields(List<Field> fields, List<ItemMetaDataField> metaData, string fileName, AppPage page)
        {
            // get the supposed meta data path
            var metaDataXmlPath = Path.ChangeExtension(fileName, "xml");
            if (System.IO.File.Exists(metaDataXmlPath))
            {
                var mydoc = new XPathDocument(metaDataXmlPath);
                var nav = mydoc.CreateNavigator();
                string idXpath = null;
                
                string nameXpath = null;
                // Trimming the '*' gives a prefix such as "/EWA-File/MetaData/" that field names
                // are appended to; a custom base path with no trailing '*' is used unchanged.
                var baseXpath = Helpers.GetExistingMetaDataBaseXpath(fileName, page).TrimEnd('*');
                foreach (var field in fields)
                {
                    // idXpath and nameXpath live outside the loop; every case that reaches the
                    // check below assigns both before they are used.
                    switch (field)
                    {
                        case ConnectorSearchField sf:
                            if (!sf.ImportExisting)
                            {
                                // Default layout: the element text holds the id and an attribute
                                // holds the display name, e.g. "/EWA-File/MetaData/Customer" and
                                // ".../Customer/@searchDisplay".
                                idXpath = baseXpath + field.FieldName;
                                nameXpath = baseXpath + field.FieldName + "/@searchDisplay";
                            }
                            else
                            {
                                // With ImportExisting, the field's own XPaths are used, so values
                                // can come from sidecars written by other systems.
                                idXpath = sf.ImportIdXPath;
                                nameXpath = sf.ImportNameXPath;
                            }

                            break;
                        case BrowseField bf:
                            if (!bf.ImportExisting)
                            {
                                nameXpath = baseXpath + field.FieldName + "/@browseDisplay";
                                idXpath = baseXpath + field.FieldName;
                            }
                            else
                            {
                                idXpath = bf.ImportIdXPath;
                                nameXpath = bf.ImportNameXPath;
                            }

                            break;
                        case IntegrationFindFieldProxy _:
                            nameXpath = baseXpath + field.FieldName + "/@findDisplay";
                            idXpath = baseXpath + field.FieldName;

                            break;
                        case LookupField lkf when lkf.FieldType == FieldTypes.ConnectorLookupDropDown:
                            nameXpath = baseXpath + field.FieldName + "/@lookupDisplay";
                            idXpath = baseXpath + field.FieldName;

                            break;
                        default:
                            // Every other field type is skipped without touching metaData.
                            continue;
                    }

                    // Configured import XPaths that are empty stop processing with
                    // ArgumentException.
                    if (string.IsNullOrEmpty(idXpath) || string.IsNullOrEmpty(nameXpath)) throw new ArgumentException();

                    // Single throws unless exactly one metadata entry has this field name.
                    var metaField = metaData.Single(f => f.FieldName == field.FieldName);
                    metaField.ConnectorExistingValueId = nav.SelectSingleNode(idXpath)?.Value ?? string.Empty;
                    
                    // If the display attribute is missing, the id doubles as the display name; a
                    // missing id becomes an empty string.
                    metaField.ConnectorExistingValueName = nav.SelectSingleNode(nameXpath)?.Value ?? metaField.ConnectorExistingValueId;
                }
            }
        }

        /// <summary>
        /// Reads the metadata elements of a file's sidecar into name/value pairs, using the base
        /// XPath chosen by GetExistingMetaDataBaseXpath. Elements flagged EWAGridField are kept as
        /// JSON so their rows survive, and all others contribute their concatenated inner text. No
        /// sidecar yields an empty collection.
        /// </summary>
        public static NameValueCollection GetMetaDataFromXmlFile(string filePath, AppPage pageBase)
        {
            var pendingFieldList = new NameValueCollection();
            var metaDataXmlPath = Path.ChangeExtension(filePath, ".xml");
            if (System.IO.File.Exists(metaDataXmlPath))
            {
                var xmlDoc = new XmlDocument();
                xmlDoc.Load(metaDataXmlPath);

                // Loads the same sidecar a second time to pick the XPath.
                var baseXpath = GetExistingMetaDataBaseXpath(filePath, pageBase);
                var metaDataNodes = xmlDoc.SelectNodes(baseXpath);
                foreach (XmlNode metaDataNode in metaDataNodes)
                    if (metaDataNode.Attributes != null && metaDataNode.Attributes["EWAGridField"] != null)
                        pendingFieldList.Add(metaDataNode.Name, JsonConvert.SerializeXmlNode(metaDataNode));
                    else
                        pendingFieldList.Add(metaDataNode.Name, metaDataNode.InnerText);
            }

            return pendingFieldList;
        }

        public static async Task<string> GetEwaFolderPath(AppPage pageBase, PathTypes pathType, string folderId, FilterHelper filter = null)
        {
            // First off, which base path (active directory might have changed) are they after?
            string basePath = null;
            RIAPage riaPage = pageBase as RIAPage;
            FAAPage faaPage = pageBase as FAAPage;

            // Pending and ExceptionedArchive always add the folder id; the other types take this
            // from the page's sub-folder setting.
            bool shouldIncludeFolderId = true;
            switch (pathType)
            {
                // Page types other than FAA and RIA leave basePath null for every path type.
                case PathTypes.Pending:
                    if (faaPage != null)
                        basePath = faaPage.PendingDirectory;
                    if (riaPage != null)
                        basePath = riaPage.PendingDirectory;
                    break;
                case PathTypes.Submitted:
                    if (faaPage != null)
                    {
                        basePath = faaPage.ApprovedDirectory;
                        shouldIncludeFolderId = faaPage.ApprovedSubFolders;
                    }

                    if (riaPage != null)
                    {
                        basePath = riaPage.SubmitDirectory;
                        shouldIncludeFolderId = riaPage.SubmitSubFolders;
                    }

                    break;
                case PathTypes.Exceptioned:
                    if (faaPage != null)
                    {
                        basePath = faaPage.RejectedDirectory;
                        shouldIncludeFolderId = faaPage.RejectedSubFolders;
                    }

                    if (riaPage != null)
                    {
                        basePath = riaPage.ExceptionDirectory;
                        shouldIncludeFolderId = riaPage.ExceptionSubFolders;
                    }

                    break;
                // The archive sits inside the rejected or exception directory under
                // EwaExceptionArchiveName.
                case PathTypes.ExceptionedArchive:
                    if (faaPage != null)
                        basePath = faaPage.RejectedDirectory;

                    if (riaPage != null)
                        basePath = riaPage.ExceptionDirectory;

                    if (basePath != null)
                        basePath = Path.Combine(basePath, EwaExceptionArchiveName);

                    break;
                // Only RIA pages have a custom action directory; FAA pages get no base path for
                // this type.
                case PathTypes.Custom:
                    if (riaPage != null)
                    {
                        basePath = riaPage.CustomActionDirectory;
                        shouldIncludeFolderId = riaPage.CustomActionSubFolders;
                    }

                    break;
            }

            // The optional filter lets configured directories contain template placeholders, which
            // are resolved before the folder id is appended.
            if (filter != null)
                basePath = await filter.Process(basePath);

            if (folderId != null && shouldIncludeFolderId)
            {
                // An id that is not valid URL-safe Base64 is used as the literal folder name, as
                // Base64Decode returns it unchanged.
                folderId = Base64Decode(folderId);
                if (basePath != null)
                {
                    var folderPath = Path.Combine(basePath, folderId);
                    // Rejects ids such as "..\other" that would climb out of the base, and also an
                    // id that resolves to the base itself.
                    if (!IsPathWithinFolder(basePath, folderPath))
                        throw new ArgumentException("The folder id does not refer to a folder below the configured directory.", nameof(folderId));
                    basePath = folderPath;
                }
            }

            // As in GetFolderPath, a ':' marks a physical path; anything else is mapped as a
            // virtual path.
            if (basePath != null && basePath.Contains(":")) return basePath;
            return HostingEnvironment.MapPath(basePath);
        }

        /// <summary>
        /// Compares full paths case-insensitively after giving the base exactly one trailing
        /// separator, so "C:\Data" accepts "C:\Data\x" but rejects "C:\Data2\x" and "C:\Data"
        /// itself. Relative paths are resolved against the process's current directory.
        /// </summary>
        private static bool IsPathWithinFolder(string basePath, string path)
        {
            var baseFull = Path.GetFullPath(string.IsNullOrEmpty(basePath) ? "." : basePath)
                .TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            var full = Path.GetFullPath(path);
            return full.StartsWith(baseFull, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Appends an "exceptioned" Event to the History of a sidecar XML and saves the file in
        /// place, creating the EWA-File root and History element if they are absent. The timestamp
        /// is UTC, and empty optional values add no child element.
        /// </summary>
        public static void AddExceptionedNodeToHistory(string sourceXmlFilePath, string user, string comments, string exceptionedFromPage)
        {
            var xDoc = XDocument.Load(sourceXmlFilePath);
            // Only a root element named EWA-File counts; the first History under it receives the
            // event.
            var ewaFileNodes = xDoc.Elements("EWA-File").ToArray();
            XElement ewaFile;
            if (!ewaFileNodes.Any())
            {
                ewaFile = new XElement("EWA-File");
                xDoc.Add(ewaFile);
            }
            else
            {
                ewaFile = ewaFileNodes.First();
            }

            var historyNodes = ewaFileNodes.Elements("History").ToArray();
            XElement history;
            if (!historyNodes.Any())
            {
                history = new XElement("History");
                ewaFile.Add(history);
            }
            else
            {
                history = historyNodes.First();
            }

            var eventNode = new XElement("Event");
            // DateTime.UtcNow is written through XAttribute's XML date-time conversion, so readers
            // such as FileHistory.FromEventXml get an ISO 8601 value.
            eventNode.SetAttributeValue("dateTime", DateTime.UtcNow);
            eventNode.SetAttributeValue("user", user);
            eventNode.SetAttributeValue("action", "exceptioned");

            if (!string.IsNullOrEmpty(comments))
            {
                var commentsNode = new XElement("Comments") {Value = comments};
                eventNode.Add(commentsNode);
            }

            if (!string.IsNullOrEmpty(user))
            {
                var exceptionedByUserNode = new XElement("ExceptionedByUser") {Value = user};
                eventNode.Add(exceptionedByUserNode);
            }

            if (!string.IsNullOrEmpty(exceptionedFromPage))
            {
                var exceptionedFromPageNode = new XElement("ExceptionedFromPage") {Value = exceptionedFromPage};
                eventNode.Add(exceptionedFromPageNode);
            }

            history.Add(eventNode);

            // Saves over the source file; the whole document is rewritten, not appended to.
            xDoc.Save(sourceXmlFilePath);
        }

        /// <summary>
        /// Same load, append and save sequence as AddExceptionedNodeToHistory, recording action
        /// "custom" with the user and source page, with no comments.
        /// </summary>
        public static void AddCustomActionNodeToHistory(string sourceXmlFilePath, string user, string customActionedFromPage)
        {
            var xDoc = XDocument.Load(sourceXmlFilePath);
            var ewaFileNodes = xDoc.Elements("EWA-File").ToArray();
            XElement ewaFile;
            if (!ewaFileNodes.Any())
            {
                ewaFile = new XElement("EWA-File");
                xDoc.Add(ewaFile);
            }
            else
            {
                ewaFile = ewaFileNodes.First();
            }

            var historyNodes = ewaFileNodes.Elements("History").ToArray();
            XElement history;
            if (!historyNodes.Any())
            {
                history = new XElement("History");
                ewaFile.Add(history);
            }
            else
            {
                history = historyNodes.First();
            }

            var eventNode = new XElement("Event");
            eventNode.SetAttributeValue("dateTime", DateTime.UtcNow);
            eventNode.SetAttributeValue("user", user);
            // The fixed action text lets history readers tell custom actions apart from
            // exceptions, submissions and routes.
            eventNode.SetAttributeValue("action", "custom");

            if (!string.IsNullOrEmpty(user))
            {
                var customActionByUserNode = new XElement("CustomActionByUser") {Value = user};
                eventNode.Add(customActionByUserNode);
            }

            if (!string.IsNullOrEmpty(customActionedFromPage))
            {
                var customActionFromPageNode = new XElement("CustomActionFromPage") {Value = customActionedFromPage};
                eventNode.Add(customActionFromPageNode);
            }

            history.Add(eventNode);

            xDoc.Save(sourceXmlFilePath);
        }

        /// <summary>
        /// Same sequence again, recording action "submitted" with optional comments, the submitting
        /// user and the source page.
        /// </summary>
        public static void AddSubmittedNodeToHistory(string sourceXmlFilePath, string user, string comments, string submittedFromPage)
        {
            var xDoc = XDocument.Load(sourceXmlFilePath);
            var ewaFileNodes = xDoc.Elements("EWA-File").ToArray();
            XElement ewaFile;
            if (!ewaFileNodes.Any())
            {
                ewaFile = new XElement("EWA-File");
                xDoc.Add(ewaFile);
            }
            else
            {
                ewaFile = ewaFileNodes.First();
            }

            var historyNodes = ewaFileNodes.Elements("History").ToArray();
            XElement history;
            if (!historyNodes.Any())
            {
                history = new XElement("History");
                ewaFile.Add(history);
            }
            else
            {
                history = historyNodes.First();
            }

            var eventNode = new XElement("Event");
            eventNode.SetAttributeValue("dateTime", DateTime.UtcNow);
            eventNode.SetAttributeValue("user", user);
            eventNode.SetAttributeValue("action", "submitted");

            if (!string.IsNullOrEmpty(comments))
            {
                var commentsNode = new XElement("Comments") {Value = comments};
                eventNode.Add(commentsNode);
            }

            if (!string.IsNullOrEmpty(user))
            {
                var submittedByUserNode = new XElement("SubmittedByUser") {Value = user};
                eventNode.Add(submittedByUserNode);
            }

            if (!string.IsNullOrEmpty(submittedFromPage))
            {
                var submittedFromPageNode = new XElement("SubmittedFromPage") {Value = submittedFromPage};
                eventNode.Add(submittedFromPageNode);
            }

            history.Add(eventNode);

            xDoc.Save(sourceXmlFilePath);
        }

        /// <summary>
        /// Route events take the action text from the caller and record both the target user and
        /// page and the source page.
        /// </summary>
        public static void AddRouteNodeToHistory(string sourceXmlFilePath, string user, string action, string comments,
            string routedToUser, string routedFromPage, string routedToPage)
        {
            var xDoc = XDocument.Load(sourceXmlFilePath);
            var ewaFileNodes = xDoc.Elements("EWA-File").ToArray();
            XElement ewaFile;
            if (!ewaFileNodes.Any())
            {
                ewaFile = new XElement("EWA-File");
                xDoc.Add(ewaFile);
            }
            else
            {
                ewaFile = ewaFileNodes.First();
            }

            var historyNodes = ewaFileNodes.Elements("History").ToArray();
            XElement history;
            if (!historyNodes.Any())
            {
                history = new XElement("History");
                ewaFile.Add(history);
            }
            else
            {
                history = historyNodes.First();
            }

            var eventNode = new XElement("Event");
            eventNode.SetAttributeValue("dateTime", DateTime.UtcNow);
            eventNode.SetAttributeValue("user", user);
            eventNode.SetAttributeValue("action", action);

            if (!string.IsNullOrEmpty(comments))
            {
                var commentsNode = new XElement("Comments") {Value = comments};
                eventNode.Add(commentsNode);
            }

            if (!string.IsNullOrEmpty(routedToUser))
            {
                var routedToUserNode = new XElement("RoutedToUser") {Value = routedToUser};
                eventNode.Add(routedToUserNode);
            }

            // The acting user is recorded twice: as the user attribute and as RoutedFromUser.
            if (!string.IsNullOrEmpty(user))
            {
                var routedFromUserNode = new XElement("RoutedFromUser") {Value = user};
                eventNode.Add(routedFromUserNode);
            }

            if (!string.IsNullOrEmpty(routedFromPage))
            {
                var routedFromPageNode = new XElement("RoutedFromPage") {Value = routedFromPage};
                eventNode.Add(routedFromPageNode);
            }

            if (!string.IsNullOrEmpty(routedToPage))
            {
                var routedToPageNode = new XElement("RoutedToPage") {Value = routedToPage};
                eventNode.Add(routedToPageNode);
            }

            history.Add(eventNode);

            xDoc.Save(sourceXmlFilePath);
        }

        /// <summary>
        /// Builds a new sidecar document from posted form values rather than editing the old one.
        /// It carries over BatchInfo, the old FileInfo (renamed FileInfo-Original) and the complete
        /// History from the source XML. Children are added in the order FileInfo, MetaData,
        /// BatchInfo, FileInfo-Original, History, and the caller is responsible for saving the
        /// result.
        /// </summary>
        public static XDocument CreateEwaXmlDocument(string sourceXmlPath, string fileName, string actionDescription,
            HttpRequestBase request, IPrincipal user, FormCollection metaData, List<Field> fields)
        {
            // Write the batch fields to the XML
            XPathNodeIterator batchInfoList = null;
            XPathNodeIterator fileInfoOriginalList = null;

            XPathNodeIterator historyList = null;
            // check for the batch.XML
            if (System.IO.File.Exists(sourceXmlPath))
            {
                // The source is read only when it exists; without it the new document has no
                // batch, original-info or history sections.
                var mydoc = new XPathDocument(sourceXmlPath);
                var nav = mydoc.CreateNavigator();

                fileInfoOriginalList = nav.Select("/EWA-File/FileInfo/*");
                batchInfoList = nav.Select("/EWA-File/BatchInfo/*");
                historyList = nav.Select("/EWA-File/History/*");
            }

            var newMetaDataDocument = new XDocument();
            // The EWA-App attribute later tells GetExistingMetaDataBaseXpath that this file uses
            // the fixed /EWA-File/MetaData layout.
            var ewaFileElement = new XElement("EWA-File", new XAttribute("EWA-App", true));
            var fileInfo = new XElement("FileInfo");
            fileInfo.Add(new XElement("FileName", fileName));
            // The processing time is local server time in "yyyy-MM-dd HH:mm:ss", unlike the UTC
            // timestamps on history events.
            fileInfo.Add(new XElement("DateTimeProcessed", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")));
            fileInfo.Add(new XElement("Action", actionDescription));
            if (request.IsAuthenticated)
            {
                fileInfo.Add(new XElement("ProcessedBy", user.Identity.GetUserId()));
                var email = GetEmailAdressForUser(user.Identity.GetUserId());
                fileInfo.Add(new XElement("ProcessedByEmail", email));
            }

            var metaDataFields = new XElement("MetaData");

            // convert configured fields into grid / find field types if required (other wise when loading the XML, it won't be a grid field)
            fields = fields.MapToFindFields().ToList();
            // Grid fields are recognised by the form key "<FieldName>-serialised", which holds a
            // JSON array with one object per row.
            var gridFields = fields.OfType<GridField>().ToList();
            //  if there is a field with that key, and it is a grid field
            foreach (string key in metaData)
            {
                // see if it's name is the same as a grid field
                var gridField = gridFields.FirstOrDefault(g => g.FieldName + "-serialised" == (string)key);
                if (gridField != null)
                {
                    // An empty serialised value writes no element for that grid.
                    var serialisedValue = metaData.GetValue((string)key).AttemptedValue;
                    if (!string.IsNullOrEmpty(serialisedValue))
                    {
                        var serialisedData = JArray.Parse(serialisedValue);
                        var gridXelement = new XElement(gridField.FieldName);
                        gridXelement.SetAttributeValue("EWAGridField", true);
                        foreach (var jToken in serialisedData)
                        {
                            var gridRowXel = new XElement("GridRow");
                            var row = (JObject)jToken;
                            foreach (var col in gridField.Columns)
                            {
                                // Every configured column must appear exactly once in every row
                                // object; otherwise the whole document build fails with an
                                // exception.
                                if (row.Properties().Count(p => p.Name == col.FieldName) != 1)    
                                    throw new Exception("Couldn't map serialised grid values to configured fields.");

                                var cellXelement = new XElement(col.FieldName);
                                switch (col)
                                {
                                    case CustomField customField:
                                    {
                                        // grid field can only have custom and Lookup Fields
                                        var jsonValue = row[col.FieldName];
                                        // Checkbox columns hold a JSON array and are written as
                                        // one <value> child per item, flagged EWAGridField so they
                                        // can be told apart.
                                        if (customField.FieldType == FieldTypes.CheckBoxes)
                                        {
                                            var jsonArray = (JArray)jsonValue;
                                            cellXelement.SetAttributeValue("EWAGridField", true);

                                            cellXelement.Add(jsonArray.Select(v => new XElement("value", v.ToString())));
                                        }
                                        else
                                        {
                                            // Other custom columns store the JSON token's string
                                            // form as the element text.
                                            cellXelement.Value = jsonValue.ToString();
                                        }

                                        break;
                                    }
                                    case LookupField lookupField:
                                    {
                                        var jsonValue = row[col.FieldName];
                                        // Lookup columns store their JSON value as plain text.
                                        cellXelement.Value = jsonValue.ToString();
                                        break;
                                    }
                                }
                                // only custom and lookup fields are expected as grid cell column values
                                gridRowXel.Add(cellXelement);
                            }

                            gridXelement.Add(gridRowXel);
                        }

                        metaDataFields.Add(gridXelement);
                    }
                }
                else // it's not a grid field, does it exist in the configured list
                {
                    var name = (string)key;
                    var configuredField = fields.FirstOrDefault(f => f.FieldName == name);

                    // Browse, connector search, find and connector drop-down fields post a JSON
                    // object with Value and Display; the value becomes the element text and the
                    // display text an attribute, which GetExistingXmlDataForVueFields reads back.
                    if (configuredField is BrowseField)
                    {
                        // Browsefields are a hidden input
                        var browse =
                            JsonConvert.DeserializeObject<VueBrowseExistingValueModel>(metaData.Get(key));
                        // Form keys become XML element names, so a key that is not a valid XML
                        // name makes XElement throw.
                        var metaDataField = new XElement(name, browse.Value);
                        metaDataField.SetAttributeValue("browseDisplay", browse.Display);
                        metaDataFields.Add(metaDataField);
                    }
                    else if (configuredField is ConnectorSearchField)
                    {
                        // Connector Search fields are hidden inputs
                        var connectorSearch =
                            JsonConvert.DeserializeObject<VueSearchExistingValueModel>(metaData.Get(key));
                        var metaDataField =
                            new XElement(name, connectorSearch.Value);
                        metaDataField.SetAttributeValue("searchDisplay", connectorSearch.Display);
                        metaDataFields.Add(metaDataField);
                    }
                    else if (configuredField is IntegrationFindFieldProxy)
                    {
                        // Find fields are hidden inputs
                        var find = JsonConvert.DeserializeObject<VueBrowseExistingValueModel>(metaData.Get(key));
                        var metaDataField = new XElement(name, find.Value);
                        metaDataField.SetAttributeValue("findDisplay", find.Display);
                        metaDataFields.Add(metaDataField);
                    }
                    else if (configuredField is LookupField lookupField && lookupField.FieldType == FieldTypes.ConnectorLookupDropDown)
                    {
                        // Connector Search fields are hidden inputs
                        var lookup = JsonConvert.DeserializeObject<VueSearchExistingValueModel>(metaData.Get(key));
                        var metaDataField = new XElement(name, lookup.Value);
                        metaDataField.SetAttributeValue("lookupDisplay", lookup.Display);
                        metaDataFields.Add(metaDataField);
                    }
                    else
                    {
                        // all other fields are string arrays of 1 item  (normal page), or 1+ items (disabled page for those fields that are search / browse..)
                        // rest are normal posted values
                        var values = metaData.GetValues((string)key);
                        if (values != null)
                        {
                            // Multiple posted values for one key are joined with ";", e.g.
                            // checkboxes A and B give "A;B".
                            var metaDataValue = string.Join(";", values);
                            // Button, routing, move and comment inputs are workflow controls
                            // rather than metadata, and ProcessedBy and ProcessedByEmail are
                            // written below from the signed-in user, so posted copies of them are
                            // dropped.
                            if (!name.Equals("buttonAction") 
                                && !name.Equals("routeComments") 
                                && !name.Equals("routeTargetUser") 
                                && !name.Equals("routeTargetPage") 
                                && !name.Equals("moveFileField")
                                && !name.Equals("ProcessedBy")
                                && !name.Equals("ProcessedByEmail")
                                && !name.Equals("rejectComments")
                                && !name.Equals("MoveIndexingItemTo"))
                            {
                                // A value containing "@EWAGridField" is the JSON form of a grid
                                // element made by GetMetaDataFromXmlFile, and it is turned back
                                // into XML instead of stored as text.
                                if (metaDataValue.Contains("@EWAGridField"))
                                {
                                    // populate the grid field 
                                    // if serialised from the configured grid field we need to go off the config as can only populate based on XML
                                    // if we go off the user input when moving files from overview, it might contain a field name that isn't configured (i.e. duplicated grid name), which breaks XML node creation.
                                    var jsonNodes = JsonConvert.DeserializeXmlNode(metaDataValue);
                                    metaDataFields.Add(XElement.Load(new XmlNodeReader(jsonNodes)));
                                }
                                else
                                {
                                    // Values without that marker are stored as plain element text
                                    // under the form key.
                                    metaDataFields.Add(new XElement(name, metaDataValue));
                                }
                            }
                        }
                    }
                }
            }

            // The current user's id and e-mail are always added last for an authenticated request,
            // so they cannot be set from the form.
            if (request.IsAuthenticated)
            {
                metaDataFields.Add(new XElement("ProcessedBy", user.Identity.GetUserId()));
                var email = GetEmailAdressForUser(user.Identity.GetUserId());
                metaDataFields.Add(new XElement("ProcessedByEmail", email));
            }

            //  Populate the document model.
            ewaFileElement.Add(fileInfo);
            // FileInfo and MetaData are always present; the remaining sections depend on the
            // source XML.
            ewaFileElement.Add(metaDataFields);

            // Add the new batch info fields
            if (batchInfoList != null && batchInfoList.Count > 0)
            {
                // Batch entries are copied flat as name and text only; attributes and nested
                // structure of each child are not kept.
                var ewaBatchInfo = new XElement("BatchInfo");
                foreach (XPathNavigator node in batchInfoList)
                    ewaBatchInfo.Add(new XElement(node.Name, node.Value));
                ewaFileElement.Add(ewaBatchInfo);
            }

            // Add the original batch fields too
            if (fileInfoOriginalList != null && fileInfoOriginalList.Count > 0)
            {
                // The previous FileInfo is kept under a new name, so the file name and processing
                // details of every earlier step are not lost.
                var ewaFileInfoOriginal = new XElement("FileInfo-Original");
                foreach (XPathNavigator node in fileInfoOriginalList)
                    ewaFileInfoOriginal.Add(new XElement(node.Name, node.Value));
                ewaFileElement.Add(ewaFileInfoOriginal);
            }

            // Add the original history as well
            if (historyList != null && historyList.Count > 0)
            {
                var history = new XElement("History");

                foreach (XPathNavigator node in historyList)
                {
                    // History events are copied whole through their outer XML, so attributes and
                    // child elements survive.
                    var xmlFragment = XElement.Parse(node.OuterXml);
                    history.Add(xmlFragment);
                }

                ewaFileElement.Add(history);
            }

            newMetaDataDocument.Add(ewaFileElement);
            return newMetaDataDocument;
        }

        /// <summary>
        /// Reads the Event entries from a file's sidecar and returns them ordered by their
        /// DateTime, oldest first. A missing sidecar or History element gives an empty sequence.
        /// </summary>
        public static IEnumerable<FileHistory> GetHistoryFromXmlFile(string fullName)
        {
            var metaDataXmlPath = Path.ChangeExtension(fullName, "xml");
            if (!File.Exists(metaDataXmlPath))
                return new FileHistory[0];
            
            // Only History directly under an EWA-File root is read.
            var historyNode = XDocument.Load(metaDataXmlPath).Element("EWA-File")?.Element("History");
            if (historyNode == null)
                return new FileHistory[0];
          
            var eventNodes = historyNode.Elements("Event").ToArray();
            var historyEvents = new List<FileHistory>();
            foreach (var eventNode in eventNodes) historyEvents.Add(FileHistory.FromEventXml(eventNode));

            // OrderBy keeps the file order for events with equal timestamps and runs lazily when
            // the result is enumerated.
            return historyEvents.OrderBy(e=> e.DateTime);
        }

        /// <summary>
        /// Tries to open the file exclusively; an IOException whose Win32 code is 32 or 33 counts
        /// as locked. Any other IOException, including FileNotFoundException, returns false, and
        /// exceptions of other types propagate.
        /// </summary>
        public bool IsFileLocked(string filePath)
        {
            try
            {
                // File.Open with only a mode requests read/write access with no sharing, so any
                // other open handle makes it fail.
                using (var stream = System.IO.File.Open(filePath, FileMode.Open))
                {
                }
            }
            catch (IOException ex)
            {
                // Masking with (1 << 16) - 1 = 0xFFFF keeps the low 16 bits of the HRESULT, which
                // hold the Win32 error code; e.g. FileNotFoundException's 0x80070002 gives 2.
                var w32Ex = Marshal.GetHRForException(ex) & ((1 << 16) - 1);
                return w32Ex == 32 || w32Ex == 33;
            }

            return false;
        }

        /// <summary>
        /// Destination options for indexing.
        /// </summary>
        public enum IndexingDestinations
        {
            Directory,
            DirectoryThenEmailAddress,
            DirectoryThenDelete
        }

        /// <summary>
        /// Every field kind the pages can render; ItemMetaDataField.FieldType holds one of these,
        /// and code here branches on GridView, MoveFileTo, CheckBoxes, LookupCheckBoxes,
        /// ExistingFromXML and ConnectorLookupDropDown.
        /// </summary>
        public enum FieldTypes
        {
            TextBox,
            DropDown,
            RadioButtons,
            CheckBoxes,
            MultiSelect,
            TextArea,
            Date,
            LookupTextBox,
            LookupDropDown,
            LookupCheckBoxes,
            LookupMultiSelect,
            LookupRadioButtons,
            ExistingFromXML,
            MoveFileTo,
            GridView,
            Image,
            Upload,
            UserInfo,
            Browse,
            ConnectorSearch,
            ConnectorLookupDropDown,
            Signature,
            Find,
            HtmlHelp
        }

        /// <summary>
        /// Subset of field types offered for general field configuration.
        /// </summary>
        public enum FieldTypesForAdmin
        {
            TextBox,
            DropDown,
            RadioButtons,
            CheckBoxes,
            MultiSelect,
            TextArea,
            Date,
            GridView
        }

        /// <summary>
        /// Subset of field types available for lookup fields.
        /// </summary>
        public enum LookupFieldTypesForAdmin
        {
            TextBox,
            DropDown,
            CheckBoxes,
            MultiSelect,
            RadioButtons
        }

        /// <summary>
        /// Subset of field types available for custom fields; unlike FieldTypesForAdmin it has no
        /// GridView entry.
        /// </summary>
        public enum CustomFieldTypesForAdmin
        {
            TextBox,
            DropDown,
            RadioButtons,
            CheckBoxes,
            MultiSelect,
            TextArea,
            Date
        }

        /// <summary>
        /// Selects how GetEmailAdressForUser resolves addresses; None makes it return null.
        /// </summary>
        public enum AuthenticationProviders
        {
            None,
            ActiveDirectory,
            LocalUsers
        }

        /// <summary>
        /// Chooses which configured directory GetEwaFolderPath resolves.
        /// </summary>
        public enum PathTypes
        {
            Pending,
            Submitted,
            Exceptioned,
            ExceptionedArchive,
            Custom
        }

        /// <summary>
        /// Output of ReplacePlaceholdersWithParameters: the query with provider markers and the
        /// parameters in placeholder order.
        /// </summary>
        public class LookupReplaceResult
        {
            public LookupReplaceResult()
            {
                // The list is created up front so a query with no placeholders still returns an
                // empty, non-null parameter list.
                Parameters = new List<LookupParameter>();
            }
            public string Query { get; set; }
            public List<LookupParameter> Parameters { get; set; }
            
            /// <summary>
            /// One command parameter: a 32-digit GUID name, and a value that holds the raw
            /// placeholder text until it is resolved.
            /// </summary>
            public class LookupParameter
            {
                public string Name { get; set; }
                public string Value { get; set; }
            }
        }
    }
}
