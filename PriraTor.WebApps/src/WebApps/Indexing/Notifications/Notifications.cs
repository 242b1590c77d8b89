using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using MailKit.Net.Smtp;
using MailKit.Security;
using Microsoft.EntityFrameworkCore;
using MimeKit;
using PriraTor.WebApps.Administration.Infrastructure.Models;
using PriraTor.WebApps.Administration.Infrastructure.Models.Pages;
using PriraTor.WebApps.Administration.Infrastructure.Pages;
using PriraTor.WebApps.Administration.Pages;
using PriraTor.WebApps.Administration.Pages.Indexing;
using PriraTor.WebApps.Indexing.ReadModel;
using Serilog;

namespace PriraTor.WebApps.Indexing.Notifications
{
    public interface INotificationIssuer
    {
        /// <summary>
        /// Sends the notices of items added to the queues of pages that ask for them.
        /// </summary>
        Task Dispatch();

        /// <summary>
        /// Sends reminders of items waiting longer than their pages allow.
        /// </summary>
        Task SendReminders();
    }

    /// <summary>
    /// What one notification run reads: the settings, the read model and the pages.
    /// </summary>
    public class IndexingNotificationContext
    {
        public IndexingNotificationContext(SettingsModel settings, IndexingReadContext read, IPageManagementService pageManagement)
        {
            Settings = settings;
            Read = read;
            PageManagement = pageManagement;
        }

        public SettingsModel Settings { get; }

        public IndexingReadContext Read { get; }

        public IPageManagementService PageManagement { get; }
    }

    /// <summary>
    /// Mails the notification address of each indexing page: how many items were added to its
    /// queues since the last run (when its added notification is on; pages stored before that flag
    /// follow NotificationsEnabled, as the administration reads them), and, as reminders, how many
    /// have waited longer than its reminder and manager days.
    /// </summary>
    public class NotificationsService : INotificationIssuer
    {
        private readonly Func<IndexingNotificationContext> _contexts;
        private readonly ILogger _logger = Log.ForContext<NotificationsService>();
        private DateTimeOffset _lastDispatch = DateTimeOffset.UtcNow;

        public NotificationsService(Func<IndexingNotificationContext> contexts)
        {
            _contexts = contexts;
        }

        public async Task Dispatch()
        {
            // The read model is projected after the items are added, so a run reaches up to the newest
            // item it can see rather than up to now: an item projected late is counted by the next run.
            // An item still being prepared (created, not yet in its queue) counts as added, since it may
            // become active only after this run.
            var since = _lastDispatch;
            var context = _contexts();
            var newest = await context.Read.Items.AsNoTracking().Where(i => i.Added > since)
                .OrderByDescending(i => i.Added).Select(i => (DateTimeOffset?)i.Added).FirstOrDefaultAsync();
            if (newest == null)
                return;
            var until = newest.Value;

            foreach (var (page, settings) in pages(context).Where(p => p.Settings.EnableAddedNotification ?? p.Settings.NotificationsEnabled))
            {
                var added = await count(context, page, i => (i.Status == ItemStatus.Created || i.Status == ItemStatus.Active) && i.Added > since && i.Added <= until);
                if (added > 0)
                {
                    await send(context.Settings.NotificationSettings, settings.ManagerNotificationAddress,
                        $"{page.Name}: {added} new item(s)",
                        $"{added} item(s) were added to the queues of {page.Name}.\n\n{context.Settings.NotificationSettings?.EmailUrl}");
                }
            }

            _lastDispatch = until;
        }

        public async Task SendReminders()
        {
            var context = _contexts();
            var now = DateTimeOffset.UtcNow;

            foreach (var (page, settings) in pages(context))
            {
                foreach (var days in new[] { settings.ReminderNotificationDays, settings.ManagerNotificationDays }.Where(d => d > 0).Distinct())
                {
                    var before = now.AddDays(-days);
                    var waiting = await count(context, page, i => i.Status == ItemStatus.Active && i.Added < before);
                    if (waiting > 0)
                    {
                        await send(context.Settings.NotificationSettings, settings.ManagerNotificationAddress,
                            $"{page.Name}: {waiting} item(s) waiting more than {days} day(s)",
                            $"{waiting} item(s) in the queues of {page.Name} have waited more than {days} day(s).\n\n{context.Settings.NotificationSettings?.EmailUrl}");
                    }
                }
            }
        }

        private static IEnumerable<(IIndexingPage Page, RIAPage Settings)> pages(IndexingNotificationContext context) =>
            context.PageManagement.GetPages()
                .OfType<IIndexingPage>()
                .Where(p => p.Enabled)
                .Select(p => (Page: p, Settings: (p as LegacyPage)?.Page as RIAPage))
                .Where(p => p.Settings != null && !string.IsNullOrWhiteSpace(p.Settings.ManagerNotificationAddress));

        private static Task<int> count(IndexingNotificationContext context, IIndexingPage page, System.Linq.Expressions.Expression<Func<ItemDto, bool>> filter)
        {
            var types = page.QueueTypes.Select(t => t.Id).ToList();
            return context.Read.Items.AsNoTracking()
                .Where(i => types.Contains(i.Queue.TypeId))
                .Where(filter)
                .CountAsync();
        }

        private async Task send(NotificationSettings smtp, string to, string subject, string body)
        {
            if (string.IsNullOrWhiteSpace(smtp?.SmtpHostName))
            {
                _logger.Warning("No SMTP server is set for notifications; not sending {subject}", subject);
                return;
            }

            var message = new MimeMessage();
            message.From.Add(MailboxAddress.Parse(smtp.SmtpFromAdddress));
            foreach (var address in to.Split(new[] { ';', ',' }, StringSplitOptions.RemoveEmptyEntries))
                message.To.Add(MailboxAddress.Parse(address.Trim()));
            message.Subject = subject;
            message.Body = new TextPart("plain") { Text = body };

            using (var client = new SmtpClient())
            {
                await client.ConnectAsync(smtp.SmtpHostName, int.TryParse(smtp.SmtpPort, out var port) ? port : 25, SecureSocketOptions.Auto, CancellationToken.None);
                if (!string.IsNullOrEmpty(smtp.SmtpUsername))
                    await client.AuthenticateAsync(smtp.SmtpUsername, smtp.SmtpPassword);
                await client.SendAsync(message);
                await client.DisconnectAsync(true);
            }

            _logger.Information("Sent indexing notification {subject} to {to}", subject, to);
        }
    }
}
