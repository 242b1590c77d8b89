/*
 * Settable link record: id, name, and whether the link is public.
 */
namespace WelroMex.API.Pages.Forms.Models
{
    public class Link
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public bool Public { get; set; }
    }
}
