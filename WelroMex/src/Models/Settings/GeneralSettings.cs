/*
 * The admin password and a string naming other admin users.
 */
namespace WelroMex.Models.Settings
{
    public class GeneralSettings
    {
        public string AdminPassword { get; set; }
        public string OtherAdminUsers { get; set; }
    }
}
