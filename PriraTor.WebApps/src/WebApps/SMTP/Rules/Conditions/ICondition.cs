/*
 * Contract for a built condition that decides, from the envelope and the parsed content, whether a
 * message matches.
 */
using MimeKit;

namespace PriraTor.WebApps.SMTP.Rules.Conditions
{
    public interface ICondition
    {
        bool IsMatch(ReceivedMessage message, MimeMessage content);
    }
}
