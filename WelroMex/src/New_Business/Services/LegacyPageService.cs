/*
 * Stores pages and page groups in a SettingsModel: pages in its AppPages list, groups in
 * AppPageGroups, and each change is persisted by calling SaveSettings. Pages are looked up,
 * created and deleted by UrlName, while UpdatePage and group membership match on Id, and a page's
 * Group is refilled from the groups whenever pages are read. Creating, deleting and moving pages
 * lock on the settings object; UpdatePage and group changes do not. Deleting a page also strips
 * its entries from every group, and updating a page rewrites group entries that named its old id.
 */
using System.Collections.Generic;
using System.Linq;
using WelroMex.Models;
using WelroMex.Models.Settings;
using WelroMex.Models.Settings.AppPages;
using WelroMex.New_Core.Interfaces.Factories;
using WelroMex.New_Core.Interfaces.Services;
using Serilog;

namespace WelroMex.New_Business.Services
{
    internal class LegacyPageService : BasePageService
    {
        private readonly SettingsModel _settings;
        private readonly ILogger _logger;

        public LegacyPageService(SettingsModel settings, IExportService exportService, ExportBundleFactory exportBundleFactory, ILogger logger)
            : base(exportService, exportBundleFactory)
        {
            _settings = settings;
            _logger = logger;
        }

        /// <summary>
        /// Iterates the live settings list, setting Group on each page as a side effect, and
        /// returns that same list wrapped as a queryable, so later changes to AppPages show through
        /// it.
        /// </summary>
        public override IQueryable<IAppPage> GetPages()
        {
            var pages = _settings.AppPages.AsQueryable();
            foreach (var page in pages)
            {
                page.Group = GetPageGroup(page.Id);
            }
            return pages;
        }

        /// <summary>
        /// Matches pageId against UrlName; with no match it returns false and a null page,
        /// otherwise the page's Group is refreshed before returning true.
        /// </summary>
        public override bool TryGetPage(string pageId, out IAppPage appPage)
        {
            appPage = _settings.AppPages.FirstOrDefault(p => p.UrlName == pageId);
            if (appPage != null)
            {
                appPage.Group = GetPageGroup(pageId);
            }
            return appPage != null;
        }

        /// <summary>
        /// Group entries are renamed before the page list is touched. The stored page is found by
        /// existingId when given, else by the page's own Id, e.g. renaming "a" to "b" passes
        /// existingId "a". If no page matches or the page is not an AppPage, the list is left as it
        /// was, yet settings are still saved and the passed page is returned.
        /// </summary>
        public override IAppPage UpdatePage(IAppPage page, string existingId = null)
        {
            UpdatePageIdInAnyGroups(page, existingId);
            var index = _settings.AppPages.FindIndex(p => p.Id == (existingId ?? page.Id));
            if (index >= 0 && page is AppPage castPage)
            {
                _settings.AppPages[index] = castPage;
            }
            _settings.SaveSettings();
            return page;
        }

        /// <summary>
        /// Rewrites each group entry whose Identifier equals existingId to the page's current Id,
        /// then stores the groups through UpdateGroups, which saves settings even when no entry
        /// changed.
        /// </summary>
        private void UpdatePageIdInAnyGroups(IAppPage page, string existingId)
        {
            var groups = GetGroups();
            foreach (var group in groups)
            {
                foreach (var groupPage in group.Pages)
                {
                    if (groupPage.Identifier == existingId)
                    {
                        groupPage.Identifier = page.Id;
                    }
                }
            }
            UpdateGroups(groups);
        }

        private void RemovePageIdInAnyGroups(string pageId)
        {
            var groups = GetGroups();
            foreach (var group in groups)
            {
                // ToList takes a snapshot so entries can be removed from group.Pages during the
                // loop; removing from the list being enumerated would throw.
                foreach (var groupPage in group.Pages.ToList())
                {
                    if (groupPage.Identifier == pageId)
                    {
                        group.Pages.Remove(groupPage);
                    }
                }
            }
            UpdateGroups(groups);
        }

        /// <summary>
        /// Only the concrete AppPage type can be stored in the settings list, so any other IAppPage
        /// implementation is rejected with ArgumentException.
        /// </summary>
        public override IAppPage CreatePage(IAppPage page)
        {
            var castPage = page as AppPage;
            if (castPage == null)
            {
                throw new System.ArgumentException("Page does not conform to legacy " + typeof(AppPage).FullName + " cast.", "page");
            }

            _logger.Debug("Checking to see whether page with Id {PageId} already exists", page.UrlName);
            // Uniqueness is by UrlName; a duplicate throws ConflictingPageException, which
            // ImportPages in the base class lets propagate.
            if (GetPages().Any(p => p.UrlName == page.UrlName))
            {
                _logger.Information("Page with Id {PageId} already exists", page.UrlName);
                throw new ConflictingPageException(page.UrlName);
            }

            // Adding and saving run under the same settings lock that DeletePage and MovePage
            // take.
            lock (_settings)
            {
                _settings.AppPages.Add(castPage);
                PostPageAddition(castPage);
                _settings.SaveSettings();
            }
            return castPage;
        }

        private void PostPageAddition(AppPage castPage)
        {
        }

        /// <summary>
        /// Overload outside the base contract that deletes by the page's UrlName.
        /// </summary>
        public bool DeletePage(IAppPage page)
        {
            return DeletePage(page.UrlName);
        }

        /// <summary>
        /// Returns false without saving when no page has this UrlName. Group cleanup runs after the
        /// lock is released and uses the same string, removing group entries whose Identifier
        /// equals it.
        /// </summary>
        public override bool DeletePage(string pageId)
        {
            lock (_settings)
            {
                var index = _settings.AppPages.FindIndex(p => pageId == p.UrlName);
                if (index < 0)
                {
                    return false;
                }
                _settings.AppPages.RemoveAt(index);
                _settings.SaveSettings();
            }
            RemovePageIdInAnyGroups(pageId);
            return true;
        }

        public override bool MovePage(string pageId, string destinationId, bool moveAfter = false)
        {
            // Works on a copy of the list: both positions are found by UrlName, the source is
            // removed and then reinserted. An unknown pageId gives index -1 and the indexer below
            // throws before anything is saved.
            var pages = GetPages().ToList();
            var pageIds = pages.Select(p => p.UrlName).ToList();
            var sourceIndex = pageIds.FindIndex(p => p == pageId);
            var destinationIndex = pageIds.FindIndex(p => p == destinationId);

            lock (_settings)
            {
                var page = pages[sourceIndex];
                pages.RemoveAt(sourceIndex);
                // Removing the source shifts later items left, so a destination after it moves
                // down by one. Example: A,B,C,D moving A before C gives source 0, destination 2,
                // which becomes 1 in B,C,D; inserting there yields B,A,C,D, and with moveAfter
                // index 2 yields B,C,A,D.
                if (sourceIndex < destinationIndex)
                {
                    destinationIndex--;
                }
                if (moveAfter)
                {
                    pages.Insert(destinationIndex + 1, page);
                }
                else
                {
                    pages.Insert(destinationIndex, page);
                }
                // The reordered copy replaces AppPages as a new list before saving.
                _settings.AppPages = pages.Cast<AppPage>().ToList();
                _settings.SaveSettings();
            }
            return true;
        }

        /// <summary>
        /// Returns the stored list itself, so callers such as UpdatePageIdInAnyGroups edit the
        /// stored groups in place.
        /// </summary>
        public override IEnumerable<AppPageGroup> GetGroups()
        {
            return _settings.AppPageGroups;
        }

        /// <summary>
        /// GetPages sets Group on every page first; the filter then keeps pages whose Id is in no
        /// group and runs lazily when the result is enumerated.
        /// </summary>
        public override IEnumerable<IAppPage> GetUngroupedPages()
        {
            return GetPages().Where(p => GetPageGroup(p.Id) == null);
        }

        /// <summary>
        /// The input is copied into a new list before being assigned, so passing the result of
        /// GetGroups() back in works; settings are saved every time.
        /// </summary>
        public override IEnumerable<AppPageGroup> UpdateGroups(IEnumerable<AppPageGroup> groups)
        {
            _settings.AppPageGroups = groups.ToList();
            _settings.SaveSettings();
            return _settings.AppPageGroups;
        }

        /// <summary>
        /// Returns the first group holding an entry with this Identifier, or null; a page listed in
        /// two groups resolves to the earlier one.
        /// </summary>
        public override AppPageGroup GetPageGroup(string pageId)
        {
            return GetGroups().FirstOrDefault(g => g.Pages.Exists(p => p.Identifier == pageId));
        }
    }
}
