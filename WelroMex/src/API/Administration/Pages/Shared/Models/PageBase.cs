/*
 * Common page properties shared by the page models: identity, display text and menu visibility.
 */
namespace WelroMex.API.Administration.Pages.Shared.Models
{
    public class PageBase
    {
        public string Id { get; set; }

        public string Name { get; set; }

        public string Description { get; set; }
        public bool MenuItemHidden { get; set; }
    }
}
