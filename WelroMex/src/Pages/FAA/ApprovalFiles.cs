using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Data;
using System.IO;
using System.Linq;
using System.Security.Principal;
using System.Threading.Tasks;
using System.Web;
using System.Web.Hosting;
using System.Web.Mvc;
using System.Xml;
using System.Xml.Linq;
using System.Xml.XPath;
using Microsoft.AspNet.Identity;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using NLog;
using PriraTor.WebApps.Administration.Fields;
using PriraTor.WebApps.Administration.Fields.Integration;
using PriraTor.WebApps.Administration.Infrastructure.Models.Pages;
using PriraTor.WebApps.Authentication;
using PriraTor.WebApps.Licensing;
using PriraTor.WebApps.Util.Encoding;
using WelroMex.API.Pages.Shared.Fields.Requests.Handlers;
using WelroMex.Fields.IMF;
using WelroMex.Models.Shared;
using WelroMex.MVC.Forms.Fields.Vue;
using WelroMex.Util.Filter.Runtime;

namespace WelroMex.Pages.FAA
{
    /// <summary>
    /// The file work of the approval screens (the members of the older Helpers class that
    /// FAAController calls, on the current page and field models). Each file's metadata and
    /// history live in a sidecar file with the same name and an ".xml" extension.
    /// </summary>
    public static class ApprovalFiles
    {
        public const string EwaExceptionArchiveName = "EWA-ExceptionArchive";

        public enum PathTypes
        {
            Pending,
            Submitted,
            Exceptioned,
            ExceptionedArchive
        }

        /// <summary>
        /// The licence must list the module enabled.
        /// </summary>
        public static bool LicensedToUseModule(string module)
        {
            var licenseManager = (ILicenseManager) DependencyResolver.Current.GetService(typeof(ILicenseManager));
            return licenseManager != null && licenseManager.TryGetModule(module, out var licensed) && licensed.Enabled;
        }

        /// <summary>
        /// The e-mail address the sign-in provider holds for the user id; null when it holds none.
        /// </summary>
        public static string GetEmailAdressForUser(string userName)
        {
            var authentication = (IAuthenticationService) DependencyResolver.Current.GetService(typeof(IAuthenticationService));
            if (authentication == null || string.IsNullOrEmpty(userName)) return null;
            var user = authentication.GetUsers(new UserSearchFilter { Id = userName }).FirstOrDefault(u => u.Id == userName);
            return string.IsNullOrEmpty(user?.Email) ? null : user.Email;
        }

        /// <summary>
        /// Exact, case-sensitive comparison of the user's email with the folder value.
        /// </summary>
        public static bool DoesUserHaveAccessToFolder(string username, string folder)
        {
            return GetEmailAdressForUser(username) == folder;
        }

        /// <summary>
        /// The configured field as the item screens show it, with no item value yet.
        /// </summary>
        public static ItemMetaDataField ToItemMetaDataField(this Field field)
        {
            return new ItemMetadataFieldFactory(new VueHelper()).Create(field);
        }

        /// <summary>
        /// Resolves the directory of a page for a path type. folder is a URL-token Base64 value;
        /// it is appended only when the sub-folder setting for that path type allows it (Pending and
        /// ExceptionedArchive always append it). A folder that leads out of the directory throws
        /// ArgumentException.
        /// </summary>
        public static async Task<string> GetEwaFolderPath(AppPage pageBase, PathTypes pathType, string folder = null, FilterHelper filterHelper = null)
        {
            string basePath = null;
            var riaPage = pageBase as RIAPage;
            var faaPage = pageBase as FAAPage;

            var shouldIncludeFolderId = true;
            switch (pathType)
            {
                case PathTypes.Pending:
                    basePath = faaPage?.PendingDirectory ?? riaPage?.PendingDirectory;
                    break;
                case PathTypes.Submitted:
                    if (faaPage != null)
                    {
                        basePath = faaPage.ApprovedDirectory;
                        shouldIncludeFolderId = faaPage.ApprovedSubFolders;
                    }
                    break;
                case PathTypes.Exceptioned:
                    if (faaPage != null)
                    {
                        basePath = faaPage.RejectedDirectory;
                        shouldIncludeFolderId = faaPage.RejectedSubFolders;
                    }
                    break;
                case PathTypes.ExceptionedArchive:
                    if (faaPage?.RejectedDirectory != null)
                        basePath = Path.Combine(faaPage.RejectedDirectory, EwaExceptionArchiveName);
                    break;
            }

            // Placeholders in the configured directory are evaluated before the folder is added.
            if (filterHelper != null)
                basePath = await filterHelper.Process(basePath);

            if (folder != null && shouldIncludeFolderId && basePath != null)
            {
                var folderPath = Path.Combine(basePath, new EncodingHelper().FromBase64(folder));
                if (!IsPathWithinFolder(basePath, folderPath))
                    throw new ArgumentException("The folder id does not refer to a folder below the configured directory.", nameof(folder));
                basePath = folderPath;
            }

            // A rooted path is used as it is; anything else is an application-relative virtual path.
            if (basePath == null || Path.IsPathRooted(basePath) || basePath.Contains(":")) return basePath;
            return HostingEnvironment.MapPath(basePath);
        }

        private static bool IsPathWithinFolder(string basePath, string path)
        {
            var baseFull = Path.GetFullPath(string.IsNullOrEmpty(basePath) ? "." : basePath)
                .TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            return Path.GetFullPath(path).StartsWith(baseFull, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Files written by this program are read at /EWA-File/MetaData; other sidecars at the
        /// page's ExistingFieldsBasePath when it is set.
        /// </summary>
        private static string GetExistingMetaDataBaseXpath(string filePath, AppPage page)
        {
            var metaDataXmlPath = Path.ChangeExtension(filePath, ".xml");
            var baseXpath = "//MetaData/*";
            if (File.Exists(metaDataXmlPath))
            {
                var xmlDoc = new XmlDocument();
                xmlDoc.Load(metaDataXmlPath);
                if (xmlDoc.SelectSingleNode("/EWA-File/@EWA-App") != null)
                {
                    baseXpath = "/EWA-File/MetaData/*";
                }
                else
                {
                    var newBaseXpath = (page as FAAPage)?.ExistingFieldsBasePath ?? (page as RIAPage)?.ExistingFieldsBasePath;
                    if (!string.IsNullOrEmpty(newBaseXpath)) baseXpath = newBaseXpath;
                }
            }

            return baseXpath;
        }

        /// <summary>
        /// The metadata values of the sidecar by element name; grid elements as their JSON.
        /// </summary>
        public static NameValueCollection GetMetaDataFromXmlFile(string filePath, AppPage pageBase)
        {
            var pendingFieldList = new NameValueCollection();
            var metaDataXmlPath = Path.ChangeExtension(filePath, ".xml");
            if (File.Exists(metaDataXmlPath))
            {
                var xmlDoc = new XmlDocument();
                xmlDoc.Load(metaDataXmlPath);

                foreach (XmlNode metaDataNode in xmlDoc.SelectNodes(GetExistingMetaDataBaseXpath(filePath, pageBase)))
                    if (metaDataNode.Attributes?["EWAGridField"] != null)
                        pendingFieldList.Add(metaDataNode.Name, JsonConvert.SerializeXmlNode(metaDataNode));
                    else
                        pendingFieldList.Add(metaDataNode.Name, metaDataNode.InnerText);
            }

            return pendingFieldList;
        }

        /// <summary>
        /// Puts the sidecar values on the configured fields of the same name; a value with no
        /// configured field is added as a read-only field. Grid values become one copy of the
        /// column fields per row.
        /// </summary>
        public static void CombineConfiguredFieldsWithXmlMetaDataFields(List<ItemMetaDataField> pageFieldList, NameValueCollection xmlMetaDataFields)
        {
            foreach (string xmlItem in xmlMetaDataFields)
            {
                var existingField = pageFieldList.FirstOrDefault(f => f.FieldName == xmlItem);
                if (existingField == null)
                {
                    pageFieldList.Add(new ItemMetaDataField { FieldName = xmlItem, SelectedValue = xmlMetaDataFields[xmlItem], FieldType = FieldTypes.ReadOnly });
                    continue;
                }

                existingField.SelectedValue = xmlMetaDataFields[xmlItem];
                if (existingField.FieldType != FieldTypes.GridView) continue;

                var gridRows = new List<ItemMetaDataField[]>();
                var jsonNodes = JsonConvert.DeserializeXmlNode(existingField.SelectedValue);
                foreach (XmlElement rowNode in jsonNodes.FirstChild.ChildNodes)
                {
                    // A deep copy per row, so that each row holds its own values.
                    var rowFields = JsonConvert.DeserializeObject<List<ItemMetaDataField>>(JsonConvert.SerializeObject(existingField.Columns));
                    foreach (XmlElement rowField in rowNode.ChildNodes)
                    {
                        var existingRowField = rowFields.FirstOrDefault(dataField => dataField.FieldName == rowField.Name);
                        if (existingRowField != null) existingRowField.SelectedValue = rowField.InnerText;
                    }

                    gridRows.Add(rowFields.ToArray());
                }

                existingField.GridRows = gridRows.ToArray();
            }
        }

        /// <summary>
        /// Fills FieldValue, the option list, of lookup fields (and lookup columns of grids) with
        /// the query's rows: columns joined by " | ", rows by ";".
        /// </summary>
        public static void ProcessConfiguredLookupFields(List<Field> configuredFields, List<ItemMetaDataField> pageFieldList)
        {
            var values = pageFieldList.GroupBy(x => x.FieldName).ToDictionary(x => x.Key, x => x.First().SelectedValue);
            foreach (var lookupField in configuredFields.OfType<LookupField>())
            {
                var field = pageFieldList.FirstOrDefault(s => s.FieldName == lookupField.FieldName);
                if (field != null) field.FieldValue = RunLookupAndReturnValues(lookupField, values);
            }

            foreach (var gridLookupField in configuredFields.OfType<GridField>().SelectMany(g => g.Columns.OfType<LookupField>()))
            {
                var results = RunLookupAndReturnValues(gridLookupField, values);
                foreach (var field in pageFieldList.Where(a => a.FieldType == FieldTypes.GridView))
                {
                    var cells = field.Columns.Concat(field.GridRows?.SelectMany(row => row) ?? new ItemMetaDataField[0]);
                    foreach (var cell in cells.Where(s => s.FieldName == gridLookupField.FieldName))
                        cell.FieldValue = results;
                }
            }
        }

        private static string RunLookupAndReturnValues(LookupField lookupField, Dictionary<string, string> exisitingValues)
        {
            var table = ExecuteLookupHandler.runLookupAndReturnValuesAsTable(lookupField, null, exisitingValues);
            return string.Join(";", table.Rows.Cast<DataRow>().Select(row => string.Join(" | ", row.ItemArray)));
        }

        /// <summary>
        /// A move-to field shows as chosen the location that is this page's pending directory.
        /// </summary>
        public static void PopulateSelectedValuesForMoveFileToFields(List<ItemMetaDataField> pageFieldList, string selectedPagePendingDir)
        {
            foreach (var moveFileField in pageFieldList.Where(m => m.FieldType == FieldTypes.MoveFileTo))
            foreach (var moveFileLocation in moveFileField.Locations)
                if (moveFileLocation.Location.ToLower().Contains(selectedPagePendingDir.ToLower()))
                    moveFileField.SelectedValue = moveFileLocation.Name;
        }

        /// <summary>
        /// Sets the stored id and display text of integration fields from the sidecar.
        /// </summary>
        public static void GetExistingXmlDataForVueFields(List<Field> fields, List<ItemMetaDataField> metaData, string fileName, AppPage page)
        {
            var metaDataXmlPath = Path.ChangeExtension(fileName, "xml");
            if (!File.Exists(metaDataXmlPath)) return;

            var nav = new XPathDocument(metaDataXmlPath).CreateNavigator();
            var baseXpath = GetExistingMetaDataBaseXpath(fileName, page).TrimEnd('*');
            foreach (var field in fields)
            {
                string idXpath = baseXpath + field.FieldName;
                string nameXpath;
                switch (field)
                {
                    case ConnectorSearchField sf:
                        nameXpath = idXpath + "/@searchDisplay";
                        if (sf.ImportExisting)
                        {
                            idXpath = sf.ImportIdXPath;
                            nameXpath = sf.ImportNameXPath;
                        }
                        break;
                    case BrowseField _:
                        nameXpath = idXpath + "/@browseDisplay";
                        break;
                    case IntegrationFindField _:
                        nameXpath = idXpath + "/@findDisplay";
                        break;
                    case ConnectorLookupField _:
                        nameXpath = idXpath + "/@lookupDisplay";
                        break;
                    default:
                        continue;
                }

                if (string.IsNullOrEmpty(idXpath) || string.IsNullOrEmpty(nameXpath)) throw new ArgumentException();

                var metaField = metaData.Single(f => f.FieldName == field.FieldName);
                metaField.ConnectorExistingValueId = nav.SelectSingleNode(idXpath)?.Value ?? string.Empty;
                metaField.ConnectorExistingValueName = nav.SelectSingleNode(nameXpath)?.Value ?? metaField.ConnectorExistingValueId;
            }
        }

        /// <summary>
        /// The events of the sidecar's History, oldest first; none without a sidecar.
        /// </summary>
        public static IEnumerable<FileHistory> GetHistoryFromXmlFile(string fullName)
        {
            var metaDataXmlPath = Path.ChangeExtension(fullName, "xml");
            if (!File.Exists(metaDataXmlPath)) return new FileHistory[0];

            var historyNode = XDocument.Load(metaDataXmlPath).Element("EWA-File")?.Element("History");
            if (historyNode == null) return new FileHistory[0];

            return historyNode.Elements("Event").Select(FileHistory.FromEventXml).OrderBy(e => e.DateTime).ToList();
        }

        /// <summary>
        /// Builds a fresh metadata document from the posted form, marked EWA-App="true". From an
        /// existing sidecar it keeps BatchInfo, the old FileInfo as FileInfo-Original, and the
        /// History events.
        /// </summary>
        public static XDocument CreateEwaXmlDocument(string sourceXmlPath, string fileName, string actionDescription,
            HttpRequestBase request, IPrincipal user, FormCollection metaData, List<Field> fields)
        {
            XPathNodeIterator batchInfoList = null;
            XPathNodeIterator fileInfoOriginalList = null;
            XPathNodeIterator historyList = null;
            if (File.Exists(sourceXmlPath))
            {
                var nav = new XPathDocument(sourceXmlPath).CreateNavigator();
                fileInfoOriginalList = nav.Select("/EWA-File/FileInfo/*");
                batchInfoList = nav.Select("/EWA-File/BatchInfo/*");
                historyList = nav.Select("/EWA-File/History/*");
            }

            var ewaFileElement = new XElement("EWA-File", new XAttribute("EWA-App", true));
            var fileInfo = new XElement("FileInfo",
                new XElement("FileName", fileName),
                new XElement("DateTimeProcessed", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")),
                new XElement("Action", actionDescription));
            var metaDataFields = new XElement("MetaData");
            var processedBy = new XElement[0];
            if (request.IsAuthenticated)
            {
                var userId = user.Identity.GetUserId();
                processedBy = new[] { new XElement("ProcessedBy", userId), new XElement("ProcessedByEmail", GetEmailAdressForUser(userId)) };
                fileInfo.Add(processedBy);
            }

            var gridFields = fields.OfType<GridField>().ToList();
            foreach (string key in metaData)
            {
                var gridField = gridFields.FirstOrDefault(g => g.FieldName + "-serialised" == key);
                if (gridField != null)
                {
                    var serialisedValue = metaData.GetValue(key).AttemptedValue;
                    if (!string.IsNullOrEmpty(serialisedValue))
                        metaDataFields.Add(GridElement(gridField, JArray.Parse(serialisedValue)));
                    continue;
                }

                var configuredField = fields.FirstOrDefault(f => f.FieldName == key);
                var display = configuredField is ConnectorSearchField ? "searchDisplay"
                    : configuredField is BrowseField ? "browseDisplay"
                    : configuredField is IntegrationFindField ? "findDisplay"
                    : configuredField is ConnectorLookupField ? "lookupDisplay" : null;
                if (display != null)
                {
                    // Integration fields post their chosen value and its display text as JSON.
                    var chosen = JObject.Parse(metaData.Get(key));
                    var element = new XElement(key, (string) chosen["value"]);
                    element.SetAttributeValue(display, (string) chosen["display"]);
                    metaDataFields.Add(element);
                    continue;
                }

                var values = metaData.GetValues(key);
                // These keys are the form's own controls, not metadata; ProcessedBy is added below.
                if (values == null || new[] { "buttonAction", "routeComments", "routeTargetUser", "routeTargetPage", "moveFileField",
                        "ProcessedBy", "ProcessedByEmail", "rejectComments", "MoveIndexingItemTo" }.Contains(key))
                    continue;

                var metaDataValue = string.Join(";", values);
                // A grid value read from a sidecar comes back as the JSON of its element.
                metaDataFields.Add(metaDataValue.Contains("@EWAGridField")
                    ? XElement.Load(new XmlNodeReader(JsonConvert.DeserializeXmlNode(metaDataValue)))
                    : new XElement(key, metaDataValue));
            }

            metaDataFields.Add(processedBy.Select(e => new XElement(e)));
            ewaFileElement.Add(fileInfo, metaDataFields);

            if (batchInfoList != null && batchInfoList.Count > 0)
                ewaFileElement.Add(new XElement("BatchInfo", batchInfoList.Cast<XPathNavigator>().Select(node => new XElement(node.Name, node.Value))));
            if (fileInfoOriginalList != null && fileInfoOriginalList.Count > 0)
                ewaFileElement.Add(new XElement("FileInfo-Original", fileInfoOriginalList.Cast<XPathNavigator>().Select(node => new XElement(node.Name, node.Value))));
            if (historyList != null && historyList.Count > 0)
                ewaFileElement.Add(new XElement("History", historyList.Cast<XPathNavigator>().Select(node => XElement.Parse(node.OuterXml))));

            return new XDocument(ewaFileElement);
        }

        /// <summary>
        /// One GridRow per posted row, one element per configured column; checkbox cells hold one
        /// value element per ticked choice.
        /// </summary>
        private static XElement GridElement(GridField gridField, JArray rows)
        {
            var gridXelement = new XElement(gridField.FieldName);
            gridXelement.SetAttributeValue("EWAGridField", true);
            foreach (JObject row in rows)
            {
                var gridRowXel = new XElement("GridRow");
                foreach (var col in gridField.Columns)
                {
                    if (row.Properties().Count(p => p.Name == col.FieldName) != 1)
                        throw new Exception("Couldn't map serialised grid values to configured fields.");

                    var cellXelement = new XElement(col.FieldName);
                    var jsonValue = row[col.FieldName];
                    if (col is CustomField customField && customField.FieldType == FieldTypes.Checkbox)
                    {
                        cellXelement.SetAttributeValue("EWAGridField", true);
                        cellXelement.Add(((JArray) jsonValue).Select(v => new XElement("value", v.ToString())));
                    }
                    else if (col is CustomField || col is LookupField)
                    {
                        cellXelement.Value = jsonValue.ToString();
                    }

                    gridRowXel.Add(cellXelement);
                }

                gridXelement.Add(gridRowXel);
            }

            return gridXelement;
        }

        /// <summary>
        /// "scan.pdf" becomes "scan_1.pdf", "scan_2.pdf" and so on while the name is taken.
        /// </summary>
        public static string NextAvailableFilename(string path)
        {
            if (!File.Exists(path)) return path;

            var pattern = Path.HasExtension(path)
                ? path.Insert(path.LastIndexOf(Path.GetExtension(path), StringComparison.Ordinal), "_{0}")
                : path + "_{0}";
            var index = 1;
            while (File.Exists(string.Format(pattern, index))) index++;
            return string.Format(pattern, index);
        }

        /// <summary>
        /// Does nothing when the source is missing; the destination folder is created first.
        /// </summary>
        public static void MoveFileToPath(string sourceFilePath, string destFilePath)
        {
            if (!File.Exists(sourceFilePath)) return;

            Directory.CreateDirectory(Path.GetDirectoryName(destFilePath));
            LogManager.GetLogger("General").Debug("Attempting to move file from {0} to {1}", sourceFilePath, destFilePath);
            File.Move(sourceFilePath, destFilePath);
        }

        public static void CreateFolderStructureIfNeeded(string filePath)
        {
            try
            {
                Directory.CreateDirectory(Path.GetDirectoryName(filePath) ?? string.Empty);
            }
            catch (Exception ex)
            {
                LogManager.GetLogger("General").Error(ex);
            }
        }

        public static void AddExceptionedNodeToHistory(string sourceXmlFilePath, string user, string comments = null, string urlName = null)
        {
            AddEventToHistory(sourceXmlFilePath, user, "exceptioned", comments,
                new XElement("ExceptionedByUser", user), new XElement("ExceptionedFromPage", urlName));
        }

        public static void AddSubmittedNodeToHistory(string sourceXmlFilePath, string user, string comments = null, string urlName = null)
        {
            AddEventToHistory(sourceXmlFilePath, user, "submitted", comments,
                new XElement("SubmittedByUser", user), new XElement("SubmittedFromPage", urlName));
        }

        /// <summary>
        /// The acting user is also recorded as RoutedFromUser.
        /// </summary>
        public static void AddRouteNodeToHistory(string sourceXmlFilePath, string user, string action, string comments,
            string routedToUser, string routedFromPage, string routedToPage)
        {
            AddEventToHistory(sourceXmlFilePath, user, action, comments,
                new XElement("RoutedToUser", routedToUser), new XElement("RoutedFromUser", user),
                new XElement("RoutedFromPage", routedFromPage), new XElement("RoutedToPage", routedToPage));
        }

        /// <summary>
        /// Appends one Event (time in UTC) to the sidecar's History, with the comments and the
        /// given details that have a value, and saves the sidecar in place.
        /// </summary>
        private static void AddEventToHistory(string sourceXmlFilePath, string user, string action, string comments, params XElement[] details)
        {
            var xDoc = XDocument.Load(sourceXmlFilePath);
            var ewaFile = xDoc.Element("EWA-File");
            if (ewaFile == null)
            {
                ewaFile = new XElement("EWA-File");
                xDoc.Add(ewaFile);
            }

            var history = ewaFile.Element("History");
            if (history == null)
            {
                history = new XElement("History");
                ewaFile.Add(history);
            }

            var eventNode = new XElement("Event",
                new XAttribute("dateTime", DateTime.UtcNow),
                new XAttribute("user", user ?? string.Empty),
                new XAttribute("action", action));
            eventNode.Add(new[] { new XElement("Comments", comments) }.Concat(details).Where(e => !string.IsNullOrEmpty(e.Value)));
            history.Add(eventNode);

            xDoc.Save(sourceXmlFilePath);
        }
    }
}
