using System.Net.Mail;
using System.Threading;
using System.Threading.Tasks;

namespace PriraTor.WebApps.Forms
{
    /// <summary>
    /// Sends the e-mails of the forms pages (notifications and e-mail outputs).
    /// </summary>
    public interface IEmailSender
    {
        Task Send(MailMessage message, CancellationToken cancellationToken);
    }
}
