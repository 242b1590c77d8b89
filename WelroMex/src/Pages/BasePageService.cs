/*
 * Shared base for page services: subclasses supply storage (lookup, create, update, delete,
 * ordering and groups), and this class builds export, import and field import on top of those
 * abstract methods. Export collects pages by id into a bundle context from the factory and writes
 * the bundle through the export service. Import reads pages back from a stream and creates each
 * one disabled, passing any whose Id already exists through the injected cloner first. Field
 * import parses an XML stream, appends one field per MetaData child to a fielded page, then saves
 * it through UpdatePage.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using PriraTor.WebApps.Administration.Fields;
using PriraTor.WebApps.Administration.Infrastructure.Models.Pages;
using WelroMex.New_Core.Interfaces.Factories;
using WelroMex.New_Core.Interfaces.Services;

namespace WelroMex.Pages
{
	internal abstract class BasePageService : IPageService
	{
		private readonly IExportService _exportService;
		private readonly ExportBundleFactory _exportBundleFactory;
		private readonly IPageCloner _pageCloner;

		public abstract IQueryable<IAppPage> GetPages();
		public abstract bool TryGetPage(string pageId, out IAppPage appPage);
		public abstract IAppPage UpdatePage(IAppPage page, string existingId = null);
		public abstract IAppPage CreatePage(IAppPage page);
		public abstract bool DeletePage(string pageId);
		public abstract bool MovePage(string pageId, string destinationId, bool moveAfter = false);
		public abstract bool ReorderPages(string[] orderedIds);
		public abstract IEnumerable<Group> GetGroups();
		public abstract IEnumerable<IAppPage> GetUngroupedPages();
		public abstract IEnumerable<Group> UpdateGroups(IEnumerable<Group> groups);
		public abstract Group GetPageGroup(string pageId);

		protected BasePageService(IExportService exportService, ExportBundleFactory exportBundleFactory, IPageCloner pageCloner)
		{
			_exportService = exportService;
			_exportBundleFactory = exportBundleFactory;
			_pageCloner = pageCloner;
		}

		/// <summary>
		/// A missing id throws AppPageNotFoundException before anything is written to writeTo.
		/// </summary>
		public void ExportPages(string[] pages, Stream writeTo, bool resolveDependancies = false)
		{
			var context = _exportBundleFactory.CreateBundleContext();

			// Aggregate the constituent parts into a bundle 
			foreach (var id in pages)
			{
				IAppPage page;
				if (!TryGetPage(id, out page))
				{
					throw new AppPageNotFoundException(id);
				}

				context.AddExportableItem(page);
			}

			//create bundle from args
			_exportService.ExportToStream(writeTo, context.CreateBundle(true));
		}

		public void ImportPages(Stream readFrom, bool importPageDependancies = false)
		{

			var context = _exportService.ImportFromStream(readFrom);
			foreach (var page in context.Pages)
			{
				//always disable
				page.Enabled = false;

				// Handle any duplicate pages - clone and allow through
				if (this.GetPages().Any(p=>p.Id == page.Id))
				{
					// The cloned page, not the imported one, is handed to CreatePage, so the
					// subclass's own duplicate checks apply to the clone.
					CreatePage(_pageCloner.Clone(page));
				}
				else
				{
					CreatePage(page);
				}
			}
		}

		public void ImportFields(string pageId, Stream readFrom, bool importPageDependancies = false)
		{
			IAppPage page;
			// Only pages implementing IFieldedPage can take fields, so an existing page that is
			// not fielded is also reported as not found.
			if (!TryGetPage(pageId, out page) || !(page is PriraTor.WebApps.Administration.Infrastructure.Pages.IFieldedPage fieldedPage))
			{
				throw new AppPageNotFoundException(pageId);
			}

			XmlDocument metaDataXmlDocument = new XmlDocument(); //create xml doc to hold metadata xml
			// With no resolver, loading does not fetch external resources such as DTDs referenced
			// by the stream.
			metaDataXmlDocument.XmlResolver = null;
			metaDataXmlDocument.Load(readFrom); // load xml data into xml doc

			// iterate through each of the meta data fields and create a entry for each
			XmlNode metaDataNode = metaDataXmlDocument.SelectSingleNode("//MetaData");
			// Without a MetaData element no fields are added, but the page still goes through
			// UpdatePage.
			if (metaDataNode != null)
			{
				// iterate through each of the child nodes of the MetaData node
				foreach (XmlNode fieldNode in metaDataNode.ChildNodes)
				{
					ExistingField field = new ExistingField();
					// Each child element's name becomes both field name and display name, e.g.
					// <Surname><Mandatory>True</Mandatory></Surname> gives a mandatory field named
					// Surname.
					field.DisplayName = field.FieldName = fieldNode.Name;

					if (fieldNode.HasChildNodes)
					{
						var isMandatoryNode = fieldNode.SelectSingleNode("Mandatory/text()");

						// Only the exact text "True" sets the flag; "true" or a missing Mandatory
						// node leaves the default.
						if (isMandatoryNode != null && isMandatoryNode.Value == "True")
						{
							field.ValidationMandatory = true;
						}
					}

					// Fields are appended even when the page already has one with the same name.
					fieldedPage.Fields.Add(field);
				}
			}

			// No existingId is passed, so the subclass matches the page by its own Id.
			this.UpdatePage(page);
		}
	}
}
