/*
 * Quartz job that removes stale form sessions for each enabled forms page. For every page it works
 * out a cutoff from the page's retention days. It then asks the session service to truncate
 * sessions older than that cutoff, first under the page id and then under each link id. A
 * stopwatch times the whole pass for the closing log entry.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using PriraTor.WebApps.Administration.Pages;
using PriraTor.WebApps.Administration.Pages.Forms;
using PriraTor.WebApps.Forms.Sessions;
using MediatR;
using NodaTime;
using Quartz;
using Serilog;

namespace WelroMex.Infrastructure.Scheduler
{
    internal class FormSessionCleaner : IJob
    {
        readonly IPageManagementService _pageManagement;
        readonly IMediator _mediator;
        readonly ISessionService _sessionService;
        readonly ILogger _logger = Log.ForContext<FormSessionCleaner>();

        public FormSessionCleaner(IPageManagementService pageManagement, IMediator mediator, ISessionService sessionService)
        {
            _pageManagement = pageManagement;
            _mediator = mediator;
            _sessionService = sessionService;
        }

        public async Task Execute(IJobExecutionContext context)
        {
            var expired = 0;

            var stopwatch = new System.Diagnostics.Stopwatch();
            stopwatch.Start();

            foreach (var page in getPages())
            {
                _logger.Debug("Cleaning sessions for page {pageId}", page.Id);

                // Zero retention days means sessions are kept forever, so the page is passed over
                // without computing a cutoff.
                if (page.Sessions.RetentionDays == 0)
                {
                    _logger.Debug("Page {pageId} has indefinite retention. Not removing any sessions");
                }
                else
                {
                    // The cutoff is the current UTC instant minus the retention period. A 30-day
                    // retention puts it exactly 30 × 24 hours before now.
                    var timestamp = SystemClock.Instance.GetCurrentInstant() - Duration.FromDays(page.Sessions.RetentionDays);

                    _logger.Debug("Expiring sessions not modified since {timestamp}", timestamp.ToDateTimeOffset());

                    // Truncate returns an array, and its Length is what gets counted for this key.
                    expired = (await _sessionService.Truncate(timestamp.ToDateTimeOffset(), page.Id, context.CancellationToken)).Length;
                    // Sessions opened through a form link are kept under the link's id.
                    foreach (var link in page.Links)
                        expired += (await _sessionService.Truncate(timestamp.ToDateTimeOffset(), link.Id.ToString("D"), context.CancellationToken)).Length;
                }
            }

            stopwatch.Stop();

            _logger.Information("Cleaned {count} old form sessions in {elapsed}", expired, stopwatch.Elapsed);
        }

        /// <summary>
        /// Only enabled pages of the forms type are cleaned. Other page kinds and disabled forms
        /// pages keep all their sessions.
        /// </summary>
        IEnumerable<IFormsPage> getPages()
        {
            return _pageManagement
                .GetPages()
                .OfType<IFormsPage>()
                .Where(page => page.Enabled);
        }
    }
}
