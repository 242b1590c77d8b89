/*
 * Quick-link page permissions: user and role grants held together in one array, empty by default.
 */
using WelroMex.API.Administration.Shared.Permissions.Models;

namespace WelroMex.API.Administration.Pages.QuickLinks.Models
{
    public class Permissions
    {
        public Permission[] Users { get; set; } = new Permission[0];
    }
}
