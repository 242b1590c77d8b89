using WelroMex.API.Administration.Pages.Shared.Models;

namespace WelroMex.API.Administration.Pages.Barcodes.Models
{
    /// <summary>
    /// Administration model of a barcode coversheet page: its fields, who may use it and how the
    /// coversheet is made.
    /// </summary>
    public class BarcodesPage : FieldedPageBase
    {
        public Permissions Permissions { get; set; } = new Permissions();

        public Settings Settings { get; set; } = new Settings();
    }
}
