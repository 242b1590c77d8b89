using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Web.Hosting;
using MailKit.Net.Smtp;
using MailKit.Security;
using MimeKit;
using NLog;
using PriraTor.WebApps.Administration.Infrastructure.Models.Pages;
using PriraTor.WebApps.Util.Encoding;

namespace WelroMex.Notifications
{
    /// <summary>
    /// The notices of the approval pages: the mail telling an approver that a file was routed to
    /// them, and the count of files waiting per approver kept in each pending directory's
    /// Notifications.xml (read by the pending-file reminders).
    /// </summary>
    public class NotificationsManager
    {
        public const string RoutedToTemplateName = "RoutedTo.html";

        private readonly Logger _logger;

        public NotificationsManager(Logger logger)
        {
            _logger = logger;
        }

        /// <summary>
        /// Mails the approver whose folder (its URL-token id, as the approval screens hand it on)
        /// the file was routed to, from the template RoutedTo.html of the template directory when
        /// there is one ({{pageName}}, {{fileName}}, {{user}}). Without an SMTP server nothing is
        /// sent; a notice that fails is logged, as the file is routed already.
        /// </summary>
        public void SendRoutedToEmail(FAAPage page, string folder, string user, FileInfo file)
        {
            var smtp = Startup.AppSetting.NotificationSettings;
            if (string.IsNullOrWhiteSpace(smtp?.SmtpHostName))
            {
                _logger.Warn("No SMTP server for the routed file {0}; no notice sent", file.Name);
                return;
            }

            try
            {
                var encoding = new EncodingHelper();
                var emailAddress = encoding.FromBase64(folder);
                var dictionary = new FAADictionary(page);
                dictionary.Add("fileName", () => file.Name);
                dictionary.Add("user", () => encoding.FromBase64(user));
                var template = string.IsNullOrEmpty(smtp.TemplateDirectory) ? null : new FileInfo(Path.Combine(MapPath(smtp.TemplateDirectory), RoutedToTemplateName));
                var html = template != null && template.Exists;

                var message = new MimeMessage();
                message.From.Add(MailboxAddress.Parse(smtp.SmtpFromAdddress));
                message.To.Add(MailboxAddress.Parse(emailAddress));
                message.Subject = $"{page.PageName}: {file.Name} was routed to you";
                message.Body = new TextPart(html ? "html" : "plain")
                {
                    Text = html
                        ? NotificationTemplateParser.CreateParser(new FileNotificationTemplate(template)).Render(dictionary)
                        : $"The file {file.Name} was routed to you on {page.PageName}."
                };

                using (var client = new SmtpClient())
                {
                    client.Connect(smtp.SmtpHostName, int.TryParse(smtp.SmtpPort, out var port) ? port : 25, SecureSocketOptions.Auto, CancellationToken.None);
                    if (!string.IsNullOrEmpty(smtp.SmtpUsername))
                        client.Authenticate(smtp.SmtpUsername, smtp.SmtpPassword);
                    client.Send(message);
                    client.Disconnect(true);
                }

                _logger.Info("Sent the routed notice for {0} to {1}", file.Name, emailAddress);
            }
            catch (Exception e)
            {
                _logger.Error(e, "Could not send the routed notice for {0} to {1}", file.Name, folder);
            }
        }

        public void IncrementFileCount(string pendingDirectory, string email)
        {
            ChangeFileCount(pendingDirectory, email, 1);
        }

        public void DecrementFileCount(string pendingDirectory, string email)
        {
            ChangeFileCount(pendingDirectory, email, -1);
        }

        /// <summary>
        /// Keeps the count of the approver's entry in the directory's history, never below 0.
        /// </summary>
        private void ChangeFileCount(string pendingDirectory, string email, int change)
        {
            var directory = MapPath(pendingDirectory);
            if (string.IsNullOrEmpty(directory) || !Directory.Exists(directory)) return;

            var basePath = directory.TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
            var history = new NotificationHistory().LoadHistory(basePath);
            var item = history.Notifications.FirstOrDefault(n => n.Email == email);
            if (item == null)
            {
                item = new NotificationItem(email, 0, DateTime.MinValue);
                history.Notifications.Add(item);
            }

            item.FileCount = Math.Max(0, item.FileCount + change);
            history.SaveHistroy(basePath);
        }

        private static string MapPath(string path) =>
            path == null || Path.IsPathRooted(path) ? path : HostingEnvironment.MapPath(path);
    }
}
