using PriraTor.WebApps.Administration.Infrastructure.Models;
using PriraTor.WebApps.Encryption;
using WelroMex.Interfaces.Services;
using WelroMex.New_Core.Types.Configuration;
using Serilog;
using System;
using System.Net;
using System.Net.Mail;

using SysNetMail = System.Net.Mail;

namespace WelroMex.New_Core.Interfaces.Services
{
    public class SmtpService : ISmtpService
    {
        private readonly SettingsModel _settings;
        private readonly IEncryptionHelper _encryptionHelper;
        private readonly IConfigurationService _configurationService;
        private readonly ILogger _logger = Log.ForContext<SmtpService>();
        public SmtpService(SettingsModel settings, IEncryptionHelper encryptionHelper, IConfigurationService configurationService)
        {
            _settings = settings;
            _encryptionHelper = encryptionHelper;
            _configurationService = configurationService;
        }
        /// <summary>
        /// The test message uses the given settings, not the saved ones, and its sender is the From
        /// address in those settings.
        /// </summary>
        public void SendTestEmail(WelroMex.New_Core.Types.Configuration.NotificationSettings notificationSettings, string sendToEmailAddress)
        {
            using (var smtpClient = GetSmtpClient(notificationSettings))
            {
                var email = new SysNetMail.MailMessage(notificationSettings.SmtpFromAdddress, sendToEmailAddress)
                {
                    Subject = "Test Email",
                    Body = "If you are reading this your notification settings are working."
                };
                _logger.Debug("Sending test notification");
                smtpClient.Send(email);
            }
        }

        /// <summary>
        /// Given settings are converted and used in place of the saved ones, so settings can be
        /// tried before they are saved. The caller owns the returned client and disposes it.
        /// </summary>
        public SmtpClient GetSmtpClient(WelroMex.New_Core.Types.Configuration.NotificationSettings testNotificationSettings = null)
        {
            var smtpClient = new SmtpClient();

            var notificationSettings = _settings.NotificationSettings;

            if (testNotificationSettings != null)
            {
                notificationSettings = _configurationService.ConvertNotifcationSettings(testNotificationSettings);
            }

            smtpClient.Host = notificationSettings.SmtpHostName;
            // When the port is held as text, a null port converts to 0, which the SmtpClient port
            // setter refuses, and text that is not a number throws FormatException.
            smtpClient.Port = Convert.ToInt32(notificationSettings.SmtpPort);
            smtpClient.DeliveryMethod = SmtpDeliveryMethod.Network;
            // Only Explicit turns on EnableSsl. Any other value sends without it.
            if (notificationSettings.SmtpSecurity == SmtpSecurity.Explicit)
            {
                _logger.Debug("Using Explicit SSL/TLS security.");
                smtpClient.EnableSsl = true;
            }

            if (!string.IsNullOrEmpty(notificationSettings.SmtpUsername))
            {
                _logger.Debug("Using provided SMTP credentials.");

                // The password is held encrypted and is decrypted only here, when the credential
                // is built.
                smtpClient.Credentials = new NetworkCredential(notificationSettings.SmtpUsername, _encryptionHelper.Decrypt(notificationSettings.SmtpPassword));
            }
            else
            {
                // Without a username no credentials are sent, not even the process's default ones.
                smtpClient.UseDefaultCredentials = false;
            }

            return smtpClient;
        }
    }
}
