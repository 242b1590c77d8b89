/*
 * Quick-link page model adding a target Address and permissions, which start empty rather than
 * null.
 */
using WelroMex.API.Administration.Shared.Permissions.Models;
using WelroMex.API.Administration.Pages.Shared.Models;

namespace WelroMex.API.Administration.Pages.QuickLinks.Models
{
    public class QuickLinkPage : PageBase
    {
        public string Address { get; set; }

        public Permissions Permissions { get; set; } = new Permissions();
    }
}
