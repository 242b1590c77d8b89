/*
 * Barcode coversheet page settings. The constructor sets the page type to BCGPage. The page
 * carries a field list that starts empty, along with the barcode type, output format, the source
 * it is generated by, and the column count and DPI.
 */
using System.Collections.Generic;
using PriraTor.WebApps.Administration.Fields;
using PriraTor.WebApps.Administration.Infrastructure.Pages;
using PriraTor.WebApps.Administration.Pages.Barcode;

namespace PriraTor.WebApps.Administration.Infrastructure.Models.Pages.BarcodeCoversheet
{
    /// <summary>
    /// Barcode coversheet page as stored in the settings.
    /// </summary>
    public class BCGPage : AppPage, IFieldedPage
    {
        public BCGPage()
        {
            PageType = PageType.BCGPage;
        }

        public List<Field> Fields { get; set; } = new List<Field>();
        public string BarcodeType { get; set; }
        public OutputFormat OutputFormat { get; set; }
        public GeneratedBySource GeneratedByField { get; set; }
        public int BarcodeColumns { get; set; }
        public int BarcodeDpi { get; set; }
    }
}
