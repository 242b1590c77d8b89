/*
 * Client model of a web scanner page: shared page fields plus permissions and scanner settings.
 */
namespace WelroMex.API.Administration.Pages.WebScanner.Models
{
    using WelroMex.API.Administration.Pages.Shared.Models;

    public class WebScannerPage : PageBase
    {
        public Permissions Permissions { get; set; }

        public Settings Settings { get; set; }
    }
}
