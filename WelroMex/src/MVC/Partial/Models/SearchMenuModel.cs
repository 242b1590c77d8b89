/*
 * Carries one Enabled flag, filled from a cached general setting.
 */
namespace WelroMex.MVC.Partial.Models
{
    public class SearchMenuModel
    {
        public bool Enabled { get; set; }
    }
}
