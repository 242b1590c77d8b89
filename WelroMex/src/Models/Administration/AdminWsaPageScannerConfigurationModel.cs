/*
 * Scanner settings for a WSA page: URL, type, username or logged-in user flag, and key/value
 * configuration.
 */
using System.Collections.Generic;

namespace WelroMex.Models.Administration
{
    public class AdminWsaPageScannerConfigurationModel
    {
        public string Url { get; set; }

        public string Type { get; set; }

        /// <summary>
        /// Only code in this assembly can set the available types.
        /// </summary>
        public IDictionary<string, string> AvailableTypes { get; internal set; }

        public string Username { get; set; }

        public bool UseLoggedInUser { get; set; }

        public IDictionary<string, string> Configuration { get; set; }
    }
}
