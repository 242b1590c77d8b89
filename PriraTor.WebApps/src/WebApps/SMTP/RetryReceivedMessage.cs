using MediatR;

namespace PriraTor.WebApps.SMTP
{
    /// <summary>
    /// Runs the rules again on one received message that is held or faulted.
    /// </summary>
    public class RetryReceivedMessage : IRequest
    {
        public RetryReceivedMessage(string messageId)
        {
            MessageId = messageId;
        }

        public string MessageId { get; }
    }
}
