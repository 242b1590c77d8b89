/*
 * Name and id of one routing destination page, as built by RoutingModelConverter.
 */
namespace WelroMex.MVC.Pages.Indexing.Models
{
    public class RouteTargetPageModel
    {
        public string Name { get; set; }
        public string Id { get; set; }
    }
}
