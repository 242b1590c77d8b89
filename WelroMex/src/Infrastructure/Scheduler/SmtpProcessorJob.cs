/*
 * Quartz job that has the mail service process all pending mail using the job's cancellation
 * token. It never reschedules itself and lets exceptions reach Quartz, and
 * DisallowConcurrentExecution keeps runs from overlapping.
 */
using System.Threading.Tasks;
using PriraTor.WebApps.SMTP;
using Quartz;

namespace WelroMex.Infrastructure.Scheduler
{
    [DisallowConcurrentExecution]
    internal class SmtpProcessorJob : IJob
    {
        readonly IMailService _mailService;

        public SmtpProcessorJob(IMailService mailService)
        {
            _mailService = mailService;
        }

        public async Task Execute(IJobExecutionContext context)
        {
            await _mailService.ProcessAllPending(context.CancellationToken, null);
        }
    }
}
