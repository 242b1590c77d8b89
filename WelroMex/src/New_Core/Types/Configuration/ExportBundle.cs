using PriraTor.WebApps.Administration.Infrastructure.Models.Pages;
using PriraTor.WebApps.Integrations.EIS;
using System.Collections.Generic;

namespace WelroMex.New_Core.Types.Configuration
{
    public class ExportBundle
    {
        /// <summary>
        /// Both collections start empty, so they are never null after construction.
        /// </summary>
        public ExportBundle() { this.Pages = new List<IAppPage>(); this.Integrations = new List<IIntegrationInstance>(); }
        /// <summary>
        /// Defaults to "0.0.1"; only this assembly can change it.
        /// </summary>
        public string BundleVersion { get; internal set; } = "0.0.1";
        public ICollection<IAppPage> Pages { get; internal set; }
        public ICollection<IIntegrationInstance> Integrations { get; internal set; }
    }
}
