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
    public class LegacyFormsPage : LegacyPage, IFormsPage
    {
        public LegacyFormsPage(DFAPage page) : base(page)
        {
        }

        public IEnumerable<Field> Fields => ((DFAPage)Page).Fields ?? Enumerable.Empty<Field>();
    }

    public class LegacyUploadPage : LegacyPage, IUploadPage
    {
        public LegacyUploadPage(FUAPage page) : base(page)
        {
        }

        public IEnumerable<Field> Fields => ((FUAPage)Page).Fields ?? Enumerable.Empty<Field>();
    }

    public class LegacyBarcodeCoversheetPage : LegacyPage, IBarcodeCoversheetPage
    {
        public LegacyBarcodeCoversheetPage(BCGPage page) : base(page)
        {
        }

        public IEnumerable<Field> Fields => ((BCGPage)Page).Fields ?? Enumerable.Empty<Field>();
    }

    public class LegacyCustomBarcodePage : LegacyPage, ICustomBarcodePage
    {
        public LegacyCustomBarcodePage(CBGPage page) : base(page)
        {
        }
    }

    public class LegacyMonitoringPage : LegacyPage, IMonitoringPage
    {
        public LegacyMonitoringPage(MTFPage page) : base(page)
        {
        }
    }

    public class LegacyQuickLinkPage : LegacyPage, IQuickLinkPage
    {
        public LegacyQuickLinkPage(QLAPage page) : base(page)
        {
        }
    }
}
