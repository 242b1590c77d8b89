/*
 * Plain settable pair of a page id and its display name.
 */
namespace WelroMex.API.Pages.Forms.Models
{
    public class FormsPage
    {
        public string Id { get; set; }
        public string Name { get; set; }
    }
}
