/*
 * Sends mail over SMTP using notification settings copied from SettingsManager.Cached when the
 * sender is constructed. The constructor captures host, port, sender address and security mode. It
 * also builds credentials with a password decrypted through IEncryptionHelper. Send checks that
 * host, port and sender address are set, then creates a new SmtpClient for each message and
 * disposes it after sending.
 */
using System;
using System.Net;
using System.Net.Mail;
using System.Threading;
using System.Threading.Tasks;
using PriraTor.WebApps.Administration.Infrastructure.Models;
using PriraTor.WebApps.Encryption;
using PriraTor.WebApps.Forms;
using PriraTor.WebApps.Util;
using WelroMex.Administration;
using Serilog;

namespace WelroMex.Infrastructure
{
    public class EmailSender : IEmailSender
    {
        private readonly string                    _host;
        private readonly int                       _port;
        private readonly string                    _fromAdddress;
        private readonly string                    _emailUrl;
        private readonly ICredentialsByHost        _clientCredentials;
        private readonly IEncryptionHelper         _encryption;
        private readonly SmtpSecurity              _security;
        private readonly ILogger                   _logger;

        public EmailSender(SettingsManager manager, IEncryptionHelper encryption)
        {
            _logger = Log.ForContext<EmailSender>();
            _host           = manager.Cached.NotificationSettings?.SmtpHostName;
            // With no notification settings the argument is null and Convert.ToInt32 yields 0,
            // which Send rejects; host and sender address are null then too.
            _port           = Convert.ToInt32(manager.Cached.NotificationSettings?.SmtpPort);
            _fromAdddress   = manager.Cached.NotificationSettings?.SmtpFromAdddress;
            _emailUrl       = manager.Cached.NotificationSettings?.EmailUrl;
            // Must be assigned before the credential step below, because getPassword calls
            // _encryption.
            _encryption     = encryption;
            // A null settings object or null username makes the left side null, and null == false
            // is false, so no credentials are built; a blank username also leaves
            // _clientCredentials null.
            if (manager.Cached.NotificationSettings?.SmtpUsername?.IsNullOrWhitespace() == false)
            {
                _clientCredentials = new NetworkCredential(manager.Cached.NotificationSettings.SmtpUsername, getPassword(manager));
            }

            // Without settings, _security keeps the enum's default value.
            if (manager.Cached.NotificationSettings != null)
            {
                _security = manager.Cached.NotificationSettings.SmtpSecurity;
            }
        }
        private string getPassword(SettingsManager manager)
        {
            return _encryption.Decrypt(manager.Cached.NotificationSettings.SmtpPassword);
        }

        public async Task Send(MailMessage message, CancellationToken cancellationToken)
        {
            // Checked at each send, so a sender built from incomplete settings can still be
            // constructed, but each Send throws.
            if (string.IsNullOrEmpty(_host) || _port == 0 || string.IsNullOrEmpty(_fromAdddress))
            {
                throw new Exception("SMTP Server is not set up correctly");
            }
            using(SmtpClient client = new SmtpClient(_host, _port))
            {
                client.DeliveryMethod = SmtpDeliveryMethod.Network;

                if(_clientCredentials != null) 
                {
                    _logger.Debug("Using provided SMTP credentials");
                    client.Credentials = _clientCredentials;
                }
                else
                {
                    _logger.Debug("Using no credentials");
                    // Stops the client from sending the process's default network credentials.
                    client.UseDefaultCredentials = false;
                }

                // Only SmtpSecurity.Explicit turns on TLS; every other value sends in plain text.
                if (_security == SmtpSecurity.Explicit)
                {
                    _logger.Debug("Using SMTP Security");
                    client.EnableSsl = true;
                }

                await client.SendMailAsync(message);
            }
        }
    }
}
