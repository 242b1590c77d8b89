/*
 * Session options: a nullable Retention, a saving flag and contact settings.
 */
namespace WelroMex.API.Administration.Pages.Forms.Models
{
    public class Sessions
    {
        public int? Retention { get; set; }
        public bool EnableSaving { get; set; }
        public Contact Contact { get; set; }
    }
}
