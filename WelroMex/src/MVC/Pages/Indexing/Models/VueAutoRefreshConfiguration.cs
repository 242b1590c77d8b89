/*
 * Auto-refresh settings, enabled by default with a Timeout of 60.
 */
namespace WelroMex.MVC.Pages.Indexing.Models
{
    public class VueAutoRefreshConfiguration
    {
        public bool Enabled { get; set; } = true;
        public int Timeout { get; set; } = 60;
    }
}
