/*
 * Holds the admin password and the other admin users text for general settings.
 */
using System.Web;

namespace WelroMex.Models.Administration
{
    public class AdminGeneralSettingsModel
    {
        public string AdminPassword { get; set; }

        public string OtherAdminUsers { get; set; }

        private HttpPostedFileBase LogoUpload { get; set; }
    }
}
