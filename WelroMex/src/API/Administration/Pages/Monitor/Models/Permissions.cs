/*
 * Access lists for a monitor page: viewers in Users and managers in Managers, both empty by
 * default.
 */
using WelroMex.API.Administration.Shared.Permissions.Models;

namespace WelroMex.API.Administration.Pages.Monitor.Models
{
    public class Permissions
    {
        public Permission[] Users { get; set; } = new Permission[0];
        public Permission[] Managers { get; set; } = new Permission[0];
    }
}
