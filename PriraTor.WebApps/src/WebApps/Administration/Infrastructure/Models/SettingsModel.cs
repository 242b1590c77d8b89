using System.Collections.Generic;
using PriraTor.WebApps.Administration.Infrastructure.Models.Pages;
using PriraTor.WebApps.Administration.Infrastructure.Models.ScanProfiles;
using PriraTor.WebApps.Administration.Infrastructure.Models.SMTP;
using PriraTor.WebApps.Administration.Payments;

namespace PriraTor.WebApps.Administration.Infrastructure.Models
{
    /// <summary>
    /// Root of settings.xml, stored with XmlSerializer under the root element SettingsModel. The
    /// Migration element is read and written by the administration version resolver.
    /// </summary>
    public class SettingsModel
    {
        public string Migration { get; set; }

        public GeneralSettings GeneralSettings { get; set; } = new GeneralSettings();

        public AuthenticationSettings AuthenticationSettings { get; set; } = new AuthenticationSettings();

        public LocalUsersSettings LocalUsersSettings { get; set; } = new LocalUsersSettings();

        public NotificationSettings NotificationSettings { get; set; } = new NotificationSettings();

        public IntegrationSettings IntegrationSettings { get; set; }

        public List<AppPage> AppPages { get; set; } = new List<AppPage>();

        public List<Group> AppPageGroups { get; set; } = new List<Group>();

        public List<PriraTor.WebApps.Integrations.PriraTor.Instance> PriraTorServer { get; set; } = new List<PriraTor.WebApps.Integrations.PriraTor.Instance>();

        public List<PriraTorServerPool> PriraTorServerPool { get; set; } = new List<PriraTorServerPool>();

        public SMTPSettings SMTPSettings { get; set; } = new SMTPSettings();

        public List<SmtpRule> SMTPRules { get; set; } = new List<SmtpRule>();

        /// <summary>
        /// Folders that monitoring pages may watch.
        /// </summary>
        public List<string> MTFAllowedPaths { get; set; } = new List<string>();

        /// <summary>
        /// The payment providers configured by the administrator, deleted ones included.
        /// </summary>
        public List<PaymentProviderInstance> PaymentProviderInstances { get; set; } = new List<PaymentProviderInstance>();

        /// <summary>
        /// The scan profiles that capture clients scan with.
        /// </summary>
        public List<ScanProfile> ScanProfiles { get; set; } = new List<ScanProfile>();
    }
}
