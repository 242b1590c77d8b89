/*
 * States a mail item can be in, numbered from zero in declared order.
 */
namespace WelroMex.API.Administration.SMTP.Models
{
    public enum MailItemStatus
    {
        Pending,
        Hold,
        Faulted,
        Processed,
        Removed
    }
}
