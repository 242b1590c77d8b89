/*
 * Plain data holder for one browse action: its Id, display Name and Description.
 */
namespace WelroMex.API.Administration.Integrations.Models
{
    public class BrowseAction
    {
        public string Id { get; set; }
        
        public string Name { get; set; }

        public string Description { get; set; }
    }
}
