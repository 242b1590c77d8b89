/*
 * Plain data holder naming a file node and the id of its observee.
 */
namespace WelroMex.API.Pages.Monitoring.Models
{
    public class FileNodeInformation
    {
        public string Id { get; set; }
        public string ObserveeId { get; set; }
        public string Name { get; set; }
    }
}
