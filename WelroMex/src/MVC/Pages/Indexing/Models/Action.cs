/*
 * Holds one indexing action's id, name, colour, icon and an ActionFrontend whose Type string tags
 * how the client treats it.
 */
namespace WelroMex.MVC.Pages.Indexing.Models
{
    public class Action
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public string Colour { get; set; }
        public string Icon { get; set; }
        public ActionFrontend Frontend { get; set; }
    }
}
