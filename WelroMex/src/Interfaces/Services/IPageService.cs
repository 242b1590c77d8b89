/*
 * Declares how app pages are stored and arranged: they can be queried, created, updated, deleted,
 * moved and reordered, exported to and imported from streams, and grouped. TryGetPage is marked
 * obsolete, so lookups go through the IQueryable returned by GetPages.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using WelroMex.Models;
using WelroMex.Models.Settings;
using WelroMex.Models.Settings.AppPages;

namespace WelroMex.Interfaces.Services
{
    public interface IPageService
    {
        IQueryable<IAppPage> GetPages();

        [Obsolete("Should no longer be implemented. IQueryable of GetPages should be used instead")]
        bool TryGetPage(string pageId, out IAppPage appPage);

        IAppPage UpdatePage(IAppPage page, string existingId = null);

        IAppPage CreatePage(IAppPage page);

        bool DeletePage(string pageId);

        bool MovePage(string pageId, string destinationId, bool moveAfter = false);

        bool ReorderPages(string[] orderedIds);

        /// <summary>
        /// Export, page import and field import all leave dependency handling off unless their flag
        /// is set to true.
        /// </summary>
        void ExportPages(string[] pages, Stream writeTo, bool resolveDependancies = false);

        void ImportPages(Stream readFrom, bool importPageDependancies = false);

        void ImportFields(string pageId, Stream readFrom, bool importPageDependancies = false);

        IEnumerable<AppPageGroup> GetGroups();

        IEnumerable<IAppPage> GetUngroupedPages();

        IEnumerable<AppPageGroup> UpdateGroups(IEnumerable<AppPageGroup> groups);

        AppPageGroup GetPageGroup(string pageId);

    }
}
