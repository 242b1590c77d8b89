using System.Collections.Generic;

namespace PriraTor.WebApps.Administration.Pages.Barcode
{
    /// <summary>
    /// A page printing barcodes of values typed in by the user.
    /// </summary>
    public interface ICustomBarcodePage : IPage
    {
        IEnumerable<string> SupportedBarcodes { get; }
    }
}
