/*
 * Plain data holder pairing a destination id with its name.
 */
namespace WelroMex.MVC.Administration.Pages.Shared.Models
{
    public class RouteDestinationModel
    {
        public string Id { get; set; }
        public string Name { get; set; }
    }
}
