/*
 * Adds a ServiceStatus block to the connector configuration model, holding the service's version
 * range, start time and request count.
 */
using System;
using WelroMex.API.Administration.Integrations.Models;

namespace WelroMex.API.Administration.IntegrationSettings.Models
{
    public class ServiceStatus
    {
        public string ServerVersion { get; set; }
        public string MinimumAPIVersion { get; set; }
        public string LatestAPIVersion { get; set; }
        /// <summary>
        /// Null when no start time is known.
        /// </summary>
        public DateTime? ServiceStarted { get; set; }
        /// <summary>
        /// Kept as text, not a number.
        /// </summary>
        public string RequestsSinceStartup { get; set; }
    }

    public class ConnectorsConfiguration : ConnectorsConfigurationModel
    {
        public ServiceStatus ServiceStatus { get; set; }
    }
}
