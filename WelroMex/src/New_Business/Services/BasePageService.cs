/*
 * Base for page services: subclasses supply the storage of pages and groups through the abstract
 * members, and this class builds export and import on top of them. Export resolves every requested
 * id through TryGetPage, adds each page to a bundle context and writes the bundle through the
 * export service. Page import reads pages from a stream and hands each to CreatePage. Field import
 * parses an XML stream, appends one field per child of the first MetaData element to an existing
 * fielded page, and then saves that page through UpdatePage.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using WelroMex.Interfaces.Services;
using WelroMex.Models.Settings;
using WelroMex.Models.Settings.AppPages;
using WelroMex.Models.Settings.Fields;
using WelroMex.New_Core.Interfaces.Factories;
using WelroMex.New_Core.Interfaces.Services;

namespace WelroMex.New_Business.Services
{
    internal abstract class BasePageService : IPageService
    {
        private readonly IExportService _exportService;
        private readonly ExportBundleFactory _exportBundleFactory;

        public abstract IQueryable<IAppPage> GetPages();
        public abstract bool TryGetPage(string pageId, out IAppPage appPage);
        public abstract IAppPage UpdatePage(IAppPage page, string existingId = null);
        public abstract IAppPage CreatePage(IAppPage page);
        public abstract bool DeletePage(string pageId);
        public abstract bool MovePage(string pageId, string destinationId, bool moveAfter = false);
        public abstract bool ReorderPages(string[] orderedIds);
        public abstract IEnumerable<AppPageGroup> GetGroups();
        public abstract IEnumerable<IAppPage> GetUngroupedPages();
        public abstract IEnumerable<AppPageGroup> UpdateGroups(IEnumerable<AppPageGroup> groups);
        public abstract AppPageGroup GetPageGroup(string pageId);

        protected BasePageService(IExportService exportService, ExportBundleFactory exportBundleFactory)
        {
            _exportService = exportService;
            _exportBundleFactory = exportBundleFactory;
        }

        /// <summary>
        /// All lookups run before ExportToStream, so the first id that TryGetPage cannot resolve
        /// throws AppPageNotFoundException and nothing is written to the stream; an empty array
        /// exports a bundle with no items.
        /// </summary>
        public void ExportPages(string[] pages, Stream writeTo, bool resolveDependancies = false)
        {
            var context = _exportBundleFactory.CreateBundleContext();
            foreach (var pageId in pages)
            {
                IAppPage page;
                if (!TryGetPage(pageId, out page))
                {
                    throw new AppPageNotFoundException(pageId);
                }
                context.AddExportableItem(page);
            }
            _exportService.ExportToStream(writeTo, context.CreateBundle(true));
        }

        /// <summary>
        /// Pages are created one by one, so if CreatePage throws partway (LegacyPageService throws
        /// ConflictingPageException on a duplicate UrlName), the pages created before it remain.
        /// </summary>
        public void ImportPages(Stream readFrom, bool importPageDependancies = false)
        {
            foreach (var page in _exportService.ImportFromStream(readFrom).Pages)
            {
                CreatePage(page);
            }
        }

        public void ImportFields(string pageId, Stream readFrom, bool importPageDependancies = false)
        {
            IAppPage page;
            if (!TryGetPage(pageId, out page))
            {
                throw new AppPageNotFoundException(pageId);
            }

            // A page that exists but does not implement IFieldedPage is reported with the same
            // not-found exception as a missing page.
            var fieldedPage = page as IFieldedPage;
            if (fieldedPage == null)
            {
                throw new AppPageNotFoundException(pageId);
            }

            // A null XmlResolver stops the loaded document from resolving external entities or DTD
            // references.
            var document = new XmlDocument { XmlResolver = null };
            document.Load(readFrom);

            // The "//" path matches the first MetaData element anywhere in the document; if there
            // is none, no fields are added, but the page is still saved below.
            var metadataNode = document.SelectSingleNode("//MetaData");
            if (metadataNode != null)
            {
                foreach (XmlNode fieldNode in metadataNode.ChildNodes)
                {
                    // The element name serves as both display name and field name, e.g. a child
                    // element <Surname> yields a field named Surname.
                    var field = new ExistingField
                    {
                        DisplayName = fieldNode.Name,
                        FieldName = fieldNode.Name
                    };

                    if (fieldNode.HasChildNodes)
                    {
                        // Only the exact text "True" sets the mandatory flag; "true", other text
                        // or a missing Mandatory child leaves the field's default.
                        var mandatoryNode = fieldNode.SelectSingleNode("Mandatory/text()");
                        if (mandatoryNode != null && mandatoryNode.Value == "True")
                        {
                            field.ValidationMandatory = true;
                        }
                    }

                    // Fields are appended with no check against existing field names here.
                    fieldedPage.Fields.Add(field);
                }
            }

            // No existingId is passed, so the subclass locates the stored page by the page's own
            // Id.
            UpdatePage(page);
        }
    }
}
