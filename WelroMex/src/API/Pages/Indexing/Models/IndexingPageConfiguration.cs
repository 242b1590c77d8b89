/*
 * Holds one indexing page's settings: its identity and description, permission flags keyed by
 * name, the field configurations and the capture settings.
 */
using System.Collections.Generic;
using WelroMex.API.Pages.Shared.Fields.Configuration.Models;

namespace WelroMex.API.Pages.Indexing.Models
{
    public class IndexingPageConfiguration
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        /// <summary>
        /// Starts as an empty dictionary so lookups work even when no permissions are set; Fields
        /// and Capture start null.
        /// </summary>
        public Dictionary<string, bool> Permissions { get; set; } = new Dictionary<string, bool>();
        public FieldConfigurationBase[] Fields { get; set; }
        public CaptureConfiguration Capture { get; set; }
    }
}
