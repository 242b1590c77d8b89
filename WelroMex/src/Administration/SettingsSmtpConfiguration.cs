/*
 * Builds the SMTP server's options and rules afresh from SettingsManager's cached settings on each
 * call, so changes to the cached settings are picked up on the next call.
 */
using System.Collections.Generic;
using System.Linq;
using PriraTor.WebApps.SMTP.Infrastructure.SmtpServer;
using PriraTor.WebApps.SMTP.Rules;

namespace WelroMex.Administration
{
    /// <summary>
    /// The SMTP server's options and rules, as the administrator keeps them in the site's settings.
    /// </summary>
    public class SettingsSmtpConfiguration : IServerOptionsProvider, IRuleProvider
    {
        private readonly SettingsManager _settingsManager;

        public SettingsSmtpConfiguration(SettingsManager settingsManager)
        {
            _settingsManager = settingsManager;
        }

        public ServerOptions GetOptions()
        {
            // Each option is copied field by field into a new ServerOptions object on every call.
            var settings = _settingsManager.Cached.SMTPSettings;
            return new ServerOptions
            {
                Enabled = settings.Enabled,
                Port = settings.Port,
                RequireAuthentication = settings.RequireAuthentication,
                Username = settings.Username,
                Password = settings.Password,
                AllowedNetworks = settings.AllowedNetworks
            };
        }

        public IEnumerable<Rule> GetRules()
        {
            // ToList takes the rules as they are now, so a caller holding the list will not see
            // rules added to the settings afterwards.
            return _settingsManager.Cached.SMTPRules.Select(rule => new Rule
            {
                Id = rule.Id,
                Name = rule.Name,
                Operator = rule.Operator,
                Conditions = rule.Conditions,
                Action = rule.Action
            }).ToList();
        }
    }
}
