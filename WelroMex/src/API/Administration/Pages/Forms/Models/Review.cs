/*
 * Review setting with a single Enabled flag.
 */
namespace WelroMex.API.Administration.Pages.Forms.Models
{
    public class Review
    {
        public bool Enabled { get; set; }
    }
}
