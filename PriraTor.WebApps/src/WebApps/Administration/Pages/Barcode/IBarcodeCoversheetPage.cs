using System.Collections.Generic;
using PriraTor.WebApps.Administration.Fields;

namespace PriraTor.WebApps.Administration.Pages.Barcode
{
    /// <summary>
    /// A page printing coversheets whose barcode carries the values of its fields.
    /// </summary>
    public interface IBarcodeCoversheetPage : IPage
    {
        IEnumerable<Field> Fields { get; }

        /// <summary>
        /// Heading printed on the coversheet.
        /// </summary>
        string Title { get; }

        OutputFormat OutputFormat { get; }

        GeneratedBySource GeneratedBy { get; }

        string BarcodeType { get; }
    }
}
