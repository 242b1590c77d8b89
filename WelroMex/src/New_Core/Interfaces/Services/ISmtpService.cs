/*
 * Supplies an SmtpClient, optionally built from given notification settings, and sends a test
 * email to an address.
 */
using System.Net.Mail;
using WelroMex.New_Core.Types.Configuration;

namespace WelroMex.New_Core.Interfaces.Services
{
   public interface ISmtpService
    {
        SmtpClient GetSmtpClient(NotificationSettings testNotificationSettings = null);
        void SendTestEmail(NotificationSettings notificationSettings, string sendToEmailAddress);
    }
}
