/*
 * Page service backed by the cached AppPages and AppPageGroups lists of a settings manager,
 * persisting each change by blocking on Save. TryGetPage, CreatePage, DeletePage and MovePage key
 * pages by UrlName, while UpdatePage, ReorderPages and group membership key them by Id, so callers
 * must pass the matching value. Reads attach each page's Group by scanning all groups. Changes to
 * the page list in UpdatePage, CreatePage, DeletePage and MovePage run under a lock on the
 * settings object. Only concrete AppPage instances can be stored.
 */
using System;
using System.Linq;
using PriraTor.WebApps.Administration.Infrastructure.Models.Pages;
using WelroMex.New_Core.Interfaces.Factories;
using WelroMex.New_Core.Interfaces.Services;
using Serilog;

namespace WelroMex.Pages
{
	internal class LegacyPageService : BasePageService
	{
		private readonly WelroMex.Administration.SettingsManager _settings;
		private readonly ILogger _logger;

		public LegacyPageService(
			WelroMex.Administration.SettingsManager settings,
			IExportService exportService,
			ExportBundleFactory exportBundleFactory,
			ILogger logger,
			IPageCloner cloner
		) : base(exportService, exportBundleFactory, cloner)
		{
			_settings = settings;
			_logger = logger;
		}

		public override IQueryable<IAppPage> GetPages()
		{
			// The loop assigns Group on the listed pages before the query is handed back.
			var appPages = _settings.Cached.AppPages.AsQueryable();
			foreach (var page in appPages)
			{
				page.Group = GetPageGroup(page.Id);
			}

			return appPages;
		}

		public override bool TryGetPage(string pageId, out IAppPage appPage)
		{
			// Matched on UrlName, and the Group lookup below uses that same string as the group
			// identifier.
			appPage = _settings.Cached.AppPages.FirstOrDefault(p => p.UrlName == pageId);
			if (appPage != null)
			{
				appPage.Group = GetPageGroup(pageId);
			}

			return appPage != null;
		}

		public override IAppPage UpdatePage(IAppPage page, string existingId = null)
		{
			// Runs before the page list changes: group entries holding existingId are switched to
			// page.Id and the groups saved. With existingId null, only entries whose Identifier is
			// null are changed.
			UpdatePageIdInAnyGroups(page, existingId);
			lock (_settings)
			{
				// Finds the old Id when renaming, otherwise the page's own; if nothing matches or
				// the page is not an AppPage, nothing is replaced, but Save still runs and the
				// page is returned.
				var index = _settings.Cached.AppPages.FindIndex(p => p.Id == (existingId ?? page.Id));
				if (index >= 0 && page is AppPage castPage)
				{
					_settings.Cached.AppPages[index] = castPage;
				}
			}
			// Save is waited on synchronously, so the method returns only after persisting.
			_settings.Save().ConfigureAwait(false).GetAwaiter().GetResult();
			return page;
		}

		private void UpdatePageIdInAnyGroups(IAppPage page, string existingId)
		{
			var all = GetGroups();

			foreach (var group in all)
			foreach (var groupPage in group.Pages)
			{
				if (groupPage.Identifier == existingId)
				{
					groupPage.Identifier = page.Id;
				}
			}

			UpdateGroups(all);
		}

		private void RemovePageIdInAnyGroups(string pageId)
		{
			var all = GetGroups();

			foreach (var group in all)
			foreach (var groupPage in group.Pages.ToList())
			{
				if (groupPage.Identifier == pageId)
				{
					group.Pages.Remove(groupPage);
				}
			}

			UpdateGroups(all);
		}

		public override IAppPage CreatePage(IAppPage page)
		{
			if (!(page is AppPage castPage))
			{
				throw new ArgumentException("Page does not conform to legacy " + typeof(AppPage).FullName + " cast.",
					nameof(page));
			}

			_logger.Debug("Checking to see whether page with Id {PageId} already exists", page.UrlName);
			// Conflict is decided by UrlName, so a page with a new Id but an existing UrlName
			// still throws ConflictingPageException.
			if (this.GetPages().Any(p => p.UrlName == page.UrlName))
			{
				_logger.Information("Page with Id {PageId} already exists", page.UrlName);
				throw new ConflictingPageException(page.UrlName);
			}

			lock (_settings)
			{
				_settings.Cached.AppPages.Add(castPage);
				PostPageAddition(castPage);

				// Adding and saving happen under the same lock.
				_settings.Save().ConfigureAwait(false).GetAwaiter().GetResult();
			}

			return castPage;
		}

		private void PostPageAddition(AppPage castPage)
		{
		}

		public bool DeletePage(IAppPage page)
		{
			return DeletePage(page.UrlName);
		}

		public override bool DeletePage(string pageId)
		{
			lock (_settings)
			{
				var index = _settings.Cached.AppPages.FindIndex(p => pageId == p.UrlName);
				_settings.Cached.AppPages.RemoveAt(index);
				_settings.Save().ConfigureAwait(false).GetAwaiter().GetResult();
			}

			// Group entries are removed after the page list is saved, outside the lock.
			RemovePageIdInAnyGroups(pageId);
			return true;
		}

		public override bool MovePage(string pageId, string destinationId, bool moveAfter = false)
		{
			var pages = this.GetPages().ToList();
			var ids = pages.Select(p => p.UrlName).ToList();

			var fromIndex = ids.FindIndex(p => p == pageId);
			var toIndex = ids.FindIndex(p => p == destinationId);

			lock (_settings)
			{
				var item = pages[fromIndex];
				// Removing first shifts later indices, so toIndex, found before the removal,
				// is stepped back by one when the source came earlier.
				pages.RemoveAt(fromIndex);
				if (fromIndex < toIndex)
				{
					toIndex--;
				}

				// E.g. ids a,b,c,d, moving a to d: from 0, to 3, removal gives b,c,d and to 2, so
				// insert gives b,c,a,d, or b,c,d,a with moveAfter.
				if (moveAfter)
				{
					pages.Insert(toIndex + 1, item);
				}
				else
				{
					pages.Insert(toIndex, item);
				}

				// The rebuilt list replaces the cached one; Cast throws if any page is not an
				// AppPage.
				_settings.Cached.AppPages = pages.Cast<AppPage>().ToList();
				_settings.Save().ConfigureAwait(false).GetAwaiter().GetResult();
			}

			return true;
		}

		public override bool ReorderPages(string[] orderedIds)
		{
			var ordered = new System.Collections.Generic.List<IAppPage>();
			var pages = this.GetPages().ToList();

			// Ids that match no page are skipped, and pages left out of orderedIds are kept
			// after the ordered ones.
			foreach (var id in orderedIds)
			{
				var page = pages.FirstOrDefault(p => p.Id == id);
				if (page != null)
				{
					ordered.Add(page);
				}
			}

			// E.g. pages a,b,c with orderedIds c,x,a give c,a,b.
			ordered.AddRange(pages.Except(ordered));
			_settings.Cached.AppPages = ordered.Cast<AppPage>().ToList();
			_settings.Save().ConfigureAwait(false).GetAwaiter().GetResult();
			return true;
		}

		public override System.Collections.Generic.IEnumerable<Group> GetGroups()
		{
			return _settings.Cached.AppPageGroups;
		}

		public override System.Collections.Generic.IEnumerable<IAppPage> GetUngroupedPages()
		{
			// Each page's group is looked up by Id, scanning every group once per page.
			return GetPages().Where(c => GetPageGroup(c.Id) == null);
		}

		public override System.Collections.Generic.IEnumerable<Group> UpdateGroups(System.Collections.Generic.IEnumerable<Group> groups)
		{
			// The given groups replace the cached list wholesale before saving.
			_settings.Cached.AppPageGroups = groups.ToList();
			_settings.Save().ConfigureAwait(false).GetAwaiter().GetResult();
			return _settings.Cached.AppPageGroups;
		}

		public override Group GetPageGroup(string pageId)
		{
			// Gives the first group listing the identifier, or null when none does.
			return GetGroups().FirstOrDefault((Group g) =>
				g.Pages.Any((Group.Page a) => a.Identifier == pageId));
		}
	}
}
