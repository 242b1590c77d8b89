/*
 * Sharing section; GetFormsPageRequestHandler iterates Links, so mapping must leave the array
 * non-null.
 */
namespace WelroMex.API.Administration.Pages.Forms.Models
{
    public class Sharing
    {
        public Link[] Links { get; set; }
    }
}
