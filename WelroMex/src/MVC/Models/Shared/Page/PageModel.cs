/*
 * Simple page reference holding an id and a name.
 */
namespace WelroMex.MVC.Models.Shared.Page
{
    public class PageModel
    {
        public string Id { get; set; }
        public string Name { get; set; }
    }
}
