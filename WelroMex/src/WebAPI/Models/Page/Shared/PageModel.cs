/*
 * Basic page description holding its type, name and id.
 */
namespace WelroMex.WebAPI.Models.Page.Shared
{
    public class PageModel
    {
        public string Type { get; set; }

        public string Name { get; set; }

        public string Id { get; set; }
    }
}
