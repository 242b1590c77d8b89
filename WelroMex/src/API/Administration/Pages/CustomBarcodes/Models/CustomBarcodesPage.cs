/*
 * Configuration of a custom barcodes page: the shared page base plus permissions and settings.
 */
using WelroMex.API.Administration.Pages.Shared.Models;

namespace WelroMex.API.Administration.Pages.CustomBarcodes.Models
{
    public class CustomBarcodesPage : PageBase
    {
        public Permissions Permissions { get; set; }
        public Settings Settings { get; set; }
    }
}
