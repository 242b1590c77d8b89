/*
 * Retries one received message: the request's string id is parsed as a Guid and passed to
 * ProcessPending with the Held and Failed flags set and Pending cleared.
 */
using MediatR;
using PriraTor.WebApps.SMTP;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace WelroMex.API.Administration.SMTP.Requests.Handlers
{
    public class RetryReceivedMessageHandler : IRequestHandler<RetryReceivedMessage>
    {
        private readonly IMailService _mailService;

        public RetryReceivedMessageHandler(IMailService mailService)
        {
            _mailService = mailService;
        }

        public async Task<Unit> Handle(RetryReceivedMessage request, CancellationToken cancellationToken)
        {
            // Guid.Parse throws on a null or malformed id, so bad input fails before the mail
            // service is called.
            var id = Guid.Parse(request.MessageId);
            await _mailService.ProcessPending(id, cancellationToken, new ProcessInclusion
                { Held = true, Failed = true, Pending = false });
            return Unit.Value;
        }
    }
}
