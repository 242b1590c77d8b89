/*
 * Plain data holder carrying a page's type, name and id as strings.
 */
namespace WelroMex.API.Pages.Models
{
    public class PageSummary
    {
        public string Type { get; set; }
        public string Name { get; set; }
        public string Id { get; set; }
    }
}
