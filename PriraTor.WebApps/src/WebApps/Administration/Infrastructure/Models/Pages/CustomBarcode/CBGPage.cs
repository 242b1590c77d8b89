using System.Collections.Generic;
using PriraTor.WebApps.Administration.Infrastructure.Pages;

namespace PriraTor.WebApps.Administration.Infrastructure.Models.Pages.CustomBarcode
{
    /// <summary>
    /// Custom barcode page as stored in the settings.
    /// </summary>
    public class CBGPage : AppPage
    {
        public CBGPage()
        {
            PageType = PageType.CBGPage;
        }

        public List<string> SupportedBarcodeTypes { get; set; } = new List<string>();
    }
}
