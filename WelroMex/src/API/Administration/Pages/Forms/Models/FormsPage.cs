/*
 * Forms page configuration: the fielded page base plus output, permissions, display, sharing,
 * sessions, payments, notifications and review sections. GetFormsPageRequestHandler fills it from
 * the stored page data.
 */
using WelroMex.API.Administration.Pages.Shared.Models;

namespace WelroMex.API.Administration.Pages.Forms.Models
{
    public class FormsPage : FieldedPageBase
    {
        public Output Output { get; set; }
        public Permissions Permissions { get; set; }
        public Display Display { get; set; }
        public Sharing Sharing { get; set; }
        public Sessions Sessions { get; set; }

        public Payments Payments { get; set; }

        public Notifications Notifications { get; set; }
        public Review Review { get; set; }
    }
}
