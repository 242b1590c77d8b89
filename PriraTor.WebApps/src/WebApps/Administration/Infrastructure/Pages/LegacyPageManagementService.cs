/*
 * Builds the administration page list from the settings model by pulling a SettingsModel from the
 * injected factory, attaching to each stored page the group that lists its id, and wrapping it in
 * the page class for its stored type. GetPage and GetGroups both start from GetPages, so every
 * result is wrapped the same way. GetGroups then lays the stored groups over those wrapped pages
 * and can put a leading group of unlisted pages in front.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PriraTor.WebApps.Administration.Infrastructure.Models;
using PriraTor.WebApps.Administration.Infrastructure.Models.Pages;
using PriraTor.WebApps.Administration.Infrastructure.Models.Pages.BarcodeCoversheet;
using PriraTor.WebApps.Administration.Infrastructure.Models.Pages.CustomBarcode;
using PriraTor.WebApps.Administration.Infrastructure.Models.Pages.Forms;
using PriraTor.WebApps.Administration.Infrastructure.Models.Pages.Monitoring;
using PriraTor.WebApps.Administration.Infrastructure.Models.Pages.QuickLinks;
using PriraTor.WebApps.Administration.Infrastructure.Models.Pages.Upload;
using PriraTor.WebApps.Administration.Pages;

namespace PriraTor.WebApps.Administration.Infrastructure.Pages
{
    /// <summary>
    /// Serves the pages stored in the settings, each seen through the interface of its kind.
    /// The settings are read on every call, so saved changes show at once.
    /// </summary>
    public class LegacyPageManagementService : IPageManagementService
    {
        /// <summary>
        /// Invoked at the start of each query instead of holding one SettingsModel, so each call
        /// works on whatever the factory returns at that moment.
        /// </summary>
        private readonly Func<SettingsModel> _settings;

        public LegacyPageManagementService(Func<SettingsModel> settings)
        {
            _settings = settings;
        }

        public IEnumerable<IPage> GetPages()
        {
            var settings = _settings();
            // Null group or page lists in the settings count as empty, so a settings model with
            // nothing stored yields no pages instead of throwing.
            var groups = settings.AppPageGroups ?? new List<Group>();
            var pages = settings.AppPages ?? new List<AppPage>();
            // This writes Group onto the stored AppPage objects themselves. A page listed by no
            // group gets null, and a page listed by several groups gets the first one in stored
            // order.
            foreach (var page in pages)
            {
                // As the site's page service does, the stored page carries the group it is in.
                page.Group = groups.FirstOrDefault(g => g.Pages != null && g.Pages.Any(p => p.Identifier == page.Id));
            }

            // ToList builds each wrapper once, so callers enumerating the result twice see the
            // same objects.
            return pages.Select(toPage).ToList();
        }

        public TPage GetPage<TPage>(string id) where TPage : class, IPage
        {
            // Builds the whole page list and leaves the lookup by id and type to the GetPage
            // helper on IEnumerable<IPage>.
            return GetPages().GetPage<TPage>(id);
        }

        public IEnumerable<PageGroup> GetGroups(bool includeUngrouped, bool includeEmpty)
        {
            // The wrapped pages are built once here and reused for every group and for the
            // ungrouped check.
            var pages = GetPages().ToList();
            // Each member identifier is matched against the wrapped pages; identifiers with no
            // matching page are dropped, and a page listed in two groups appears in both.
            var groups = (_settings().AppPageGroups ?? new List<Group>())
                .Select(g => new PageGroup
                {
                    Id = g.GroupName,
                    Pages = (g.Pages ?? new List<Group.Page>())
                        .Select(member => pages.FirstOrDefault(p => p.Id == member.Identifier))
                        .Where(p => p != null)
                        .Select(p => new PageGroupMember { Page = p })
                        .ToList()
                })
                .ToList();

            if (includeUngrouped)
            {
                // Collects the ids of every page some group holds. For example, with pages A, B
                // and C and one group listing A, the leading group gets B and C.
                var grouped = new HashSet<string>(groups.SelectMany(g => g.Pages).Select(m => m.Page.Id));
                // The ungrouped group goes first and has no Id set.
                groups.Insert(0, new PageGroup
                {
                    Pages = pages.Where(p => !grouped.Contains(p.Id)).Select(p => new PageGroupMember { Page = p }).ToList()
                });
            }

            // Filtering runs after the insert, so an empty ungrouped group is dropped too when
            // includeEmpty is false.
            return includeEmpty ? groups : groups.Where(g => g.Pages.Any()).ToList();
        }

        private static IPage toPage(AppPage page)
        {
            // Picks the wrapper by the stored model's runtime type. Any other type, such as a web
            // scanner page, becomes an UnknownPage that exposes only the common page members.
            switch (page)
            {
                case RIAPage ria:
                    return new LegacyIndexingPage(ria);
                case DFAPage forms:
                    return new LegacyFormsPage(forms);
                case FUAPage upload:
                    return new LegacyUploadPage(upload);
                case BCGPage coversheet:
                    return new LegacyBarcodeCoversheetPage(coversheet);
                case CBGPage barcode:
                    return new LegacyCustomBarcodePage(barcode);
                case MTFPage monitoring:
                    return new LegacyMonitoringPage(monitoring);
                case QLAPage quickLinks:
                    return new LegacyQuickLinkPage(quickLinks);
                default:
                    return new UnknownPage(page);
            }
        }
    }
}
