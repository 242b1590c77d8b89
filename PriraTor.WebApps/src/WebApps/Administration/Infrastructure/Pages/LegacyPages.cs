/*
 * Adapts each kind of stored page model to its page interface. Each class keeps the stored model
 * through LegacyPage, casts it back to its own model type, and reads stored values on every
 * property access, with null lists read as empty. LinkedFormsPage instead wraps an already adapted
 * forms page together with one of its links: it takes its id and part of its enablement from the
 * link and everything else from the base page. Monitoring pages build observees from stored
 * folders when none are stored, giving them ids hashed from the folder names.
 */
using System.Collections.Generic;
using System.Linq;
using PriraTor.WebApps.Administration.Fields;
using PriraTor.WebApps.Administration.Infrastructure.Models.Pages;
using PriraTor.WebApps.Administration.Infrastructure.Models.Pages.BarcodeCoversheet;
using PriraTor.WebApps.Administration.Infrastructure.Models.Pages.CustomBarcode;
using PriraTor.WebApps.Administration.Infrastructure.Models.Pages.Forms;
using PriraTor.WebApps.Administration.Infrastructure.Models.Pages.Monitoring;
using PriraTor.WebApps.Administration.Infrastructure.Models.Pages.QuickLinks;
using PriraTor.WebApps.Administration.Infrastructure.Models.Pages.Upload;
using PriraTor.WebApps.Administration.Pages.Barcode;
using PriraTor.WebApps.Administration.Pages.Forms;
using PriraTor.WebApps.Administration.Pages.Monitoring;
using PriraTor.WebApps.Administration.Pages.QuickLinks;
using PriraTor.WebApps.Administration.Pages.Upload;

namespace PriraTor.WebApps.Administration.Infrastructure.Pages
{
    public partial class LegacyFormsPage : LegacyPage, IFormsPage
    {
        public LegacyFormsPage(DFAPage page) : base(page)
        {
        }

        /// <summary>
        /// The constructor accepts only a DFAPage and Page cannot be reassigned, so this cast
        /// holds.
        /// </summary>
        private DFAPage Dfa => (DFAPage)Page;

        public IEnumerable<Field> Fields => Dfa.Fields ?? Enumerable.Empty<Field>();

        /// <summary>
        /// A new FormSessions is built on each read, so changing it does not change the stored
        /// page.
        /// </summary>
        public FormSessions Sessions => new FormSessions
        {
            EnableSaving = Dfa.EnableSaving,
            RetentionDays = Dfa.SessionRetention,
            Contact = new FormContact { EmailSource = Dfa.EmailAddress }
        };

        /// <summary>
        /// Each read wraps the stored links afresh. A null list gives no links, and ToList fixes
        /// the result for that read.
        /// </summary>
        public IEnumerable<IFormLink> Links => (Dfa.Links ?? new List<SharingLink>()).Select(l => new FormLink(l)).ToList();

        public string CustomCss => Dfa.CustomCss;
    }

    /// <summary>
    /// Exposes a stored sharing link under the link interface's names: Public becomes IsPublic and
    /// ReferrerCheck becomes Referrer.
    /// </summary>
    public class FormLink : IFormLink
    {
        private readonly SharingLink _link;

        public FormLink(SharingLink link)
        {
            _link = link;
        }

        public System.Guid Id => _link.Id;
        public string Name => _link.Name;
        public string Alias => _link.Alias;
        public bool Enabled => _link.Enabled;
        public bool IsPublic => _link.Public;
        public string Referrer => _link.ReferrerCheck;
        public bool RequireToken => _link.RequireToken;
        public string CustomCss => _link.CustomCss;
    }

    /// <summary>
    /// A forms page seen through one of its links; the link's id is the page's id.
    /// </summary>
    public partial class LinkedFormsPage : ILinkedFormsPage
    {
        public LinkedFormsPage(IFormsPage basePage, IFormLink link)
        {
            BasePage = basePage;
            Link = link;
        }

        public IFormLink Link { get; }

        public IFormsPage BasePage { get; }

        /// <summary>
        /// The "D" format is the hyphenated form of the link's Guid, which matches the comparison
        /// FormsPageLocator makes.
        /// </summary>
        public string Id => Link.Id.ToString("D");

        public string Name => BasePage.Name;

        public string Description => BasePage.Description;

        /// <summary>
        /// A link is usable only while both the page and the link are enabled, so disabling the
        /// page turns off every link.
        /// </summary>
        public bool Enabled => BasePage.Enabled && Link.Enabled;

        /// <summary>
        /// Always true, so linked views are kept out of menus no matter what the base page sets.
        /// </summary>
        public bool Hidden => true;

        public IEnumerable<Field> Fields => BasePage.Fields;

        public FormSessions Sessions => BasePage.Sessions;

        /// <summary>
        /// Returns every link of the base page, not only the link this view was opened through.
        /// </summary>
        public IEnumerable<IFormLink> Links => BasePage.Links;

        public string CustomCss => BasePage.CustomCss;
    }

    public class LegacyUploadPage : LegacyPage, IUploadPage
    {
        public LegacyUploadPage(FUAPage page) : base(page)
        {
        }

        private FUAPage Fua => (FUAPage)Page;

        public IEnumerable<Field> Fields => Fua.Fields ?? Enumerable.Empty<Field>();

        /// <summary>
        /// Null only when none of the three restrictions is on. Each value is null when its own
        /// flag is off, so with only RestrictFileSize set and an amount of 1048576, Length is
        /// 1048576 while Type and Count are null.
        /// </summary>
        public UploadRestrictions Restrictions =>
            !Fua.RestrictFileSize && !Fua.RestrictFileTypes && !Fua.RestrictFileCount
                ? null
                : new UploadRestrictions
                {
                    Length = Fua.RestrictFileSize ? Fua.RestrictFileSizeAmount : (long?)null,
                    Type = Fua.RestrictFileTypes ? Fua.RestrictFileTypesRegex : null,
                    Count = Fua.RestrictFileCount ? Fua.RestrictFileCountAmount : (int?)null
                };
    }

    public class LegacyBarcodeCoversheetPage : LegacyPage, IBarcodeCoversheetPage
    {
        public LegacyBarcodeCoversheetPage(BCGPage page) : base(page)
        {
        }

        private BCGPage Bcg => (BCGPage)Page;

        public IEnumerable<Field> Fields => Bcg.Fields ?? Enumerable.Empty<Field>();

        /// <summary>
        /// The coversheet heading comes from the stored PageName, which is separate from the page
        /// Name exposed by LegacyPage.
        /// </summary>
        public string Title => Bcg.PageName;

        public OutputFormat OutputFormat => Bcg.OutputFormat;

        public GeneratedBySource GeneratedBy => Bcg.GeneratedByField;

        public string BarcodeType => Bcg.BarcodeType;
    }

    public class LegacyCustomBarcodePage : LegacyPage, ICustomBarcodePage
    {
        public LegacyCustomBarcodePage(CBGPage page) : base(page)
        {
        }

        /// <summary>
        /// A null stored list reads as no supported barcodes.
        /// </summary>
        public IEnumerable<string> SupportedBarcodes => ((CBGPage)Page).SupportedBarcodeTypes ?? Enumerable.Empty<string>();
    }

    public class LegacyMonitoringPage : LegacyPage, IMonitoringPage
    {
        public LegacyMonitoringPage(MTFPage page) : base(page)
        {
        }

        /// <summary>
        /// Pages stored with folders only show each folder as a directory observee, with an id
        /// derived from the folder's name.
        /// </summary>
        public IEnumerable<IObservee> Observees
        {
            // Stored observees are used as they are. Folder-derived observees are built on every
            // read and are always enabled.
            get
            {
                var page = (MTFPage)Page;
                var observees = page.Observees ?? (page.FoldersToMonitor ?? new List<MonitorFolder>())
                    .Select(folder => new DirectoryObservee
                    {
                        Id = idFor(folder.FolderName),
                        Name = folder.DisplayName,
                        Enabled = true,
                        Path = folder.FolderLocation
                    })
                    .ToArray<Observee>();

                // When the page's stored observees are returned, this writes the page's download
                // setting onto those stored objects themselves.
                foreach (var observee in observees)
                {
                    observee.AllowDownloadingFiles = page.AllowDownloadingFiles;
                }

                return observees;
            }
        }

        /// <summary>
        /// An MD5 hash is 16 bytes, the exact size the Guid constructor takes. The same folder name
        /// therefore gives the same id on every read, and two folders with equal names, or with no
        /// name, share an id.
        /// </summary>
        private static System.Guid idFor(string name)
        {
            using (var md5 = System.Security.Cryptography.MD5.Create())
            {
                // A null name is hashed as an empty string instead of throwing.
                return new System.Guid(md5.ComputeHash(System.Text.Encoding.UTF8.GetBytes(name ?? string.Empty)));
            }
        }
    }

    public class LegacyQuickLinkPage : LegacyPage, IQuickLinkPage
    {
        public LegacyQuickLinkPage(QLAPage page) : base(page)
        {
        }

        /// <summary>
        /// Returns the stored link object itself, with no wrapper.
        /// </summary>
        public IQuickLink Link => ((QLAPage)Page).Link;
    }
}
