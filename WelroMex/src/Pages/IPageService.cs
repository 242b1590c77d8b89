/*
 * Central store for application pages and their groups. Pages can be queried, created, updated,
 * deleted, moved and reordered, exported and imported through streams, and have fields imported
 * into them, while groups can be read or replaced. Deleting, moving and reordering return a bool,
 * and creating and updating return the resulting page.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PriraTor.WebApps.Administration.Infrastructure.Models.Pages;

namespace WelroMex.Pages
{
    public interface IPageService
    {
        IQueryable<IAppPage> GetPages();

        [Obsolete("Should no longer be implemented. IQueryable of GetPages should be used instead")]
        bool TryGetPage(string pageId, out IAppPage appPage);

        IAppPage UpdatePage(IAppPage page, string existingId = null);
        IAppPage CreatePage(IAppPage page);
        bool DeletePage(string pageId);

        /// <summary>
        /// moveAfter is optional and defaults to false.
        /// </summary>
        bool MovePage(string pageId, string destinationId, bool moveAfter = false);
        bool ReorderPages(string[] orderedIds);

        /// <summary>
        /// Dependency resolution for export and import is off unless the flag is set.
        /// </summary>
        void ExportPages(string[] pages, System.IO.Stream writeTo, bool resolveDependancies = false);
        void ImportPages(System.IO.Stream readFrom, bool importPageDependancies = false);

        void ImportFields(string pageId, System.IO.Stream readFrom, bool importPageDependancies = false);
        
        IEnumerable<Group> GetGroups();
        IEnumerable<IAppPage> GetUngroupedPages();

        IEnumerable<Group> UpdateGroups(IEnumerable<Group> groups);

        Group GetPageGroup(string pageId);
    }
}
