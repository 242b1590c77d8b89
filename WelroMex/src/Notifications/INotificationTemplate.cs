/*
 * A notification template whose content is read through a Stream.
 */
using System.IO;

namespace WelroMex.Notifications
{
    public interface INotificationTemplate
    {
        Stream GetStream();
    }
}
