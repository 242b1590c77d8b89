/*
 * API model for a monitor page, with its settings, permissions and the list of observees it
 * watches.
 */
using Newtonsoft.Json;

namespace WelroMex.API.Administration.Pages.Monitor.Models
{
    public class MonitorPage
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public Permissions Permissions { get; set; } = new Permissions();

        public int AutoRefreshInterval { get; set; }

        /// <summary>
        /// Each array element is read and written through ObserveeConverter, because the abstract
        /// Observee cannot be created by Json.NET on its own.
        /// </summary>
        [JsonProperty(ItemConverterType = typeof(ObserveeConverter))]
        public Observee[] Observee { get; set; } = new Observee[0];

        public bool AllowDownloadingFiles { get; set; }
        public bool MenuItemHidden { get; set; }
        public string ExcludeExtensions { get; set; }
    }
}
