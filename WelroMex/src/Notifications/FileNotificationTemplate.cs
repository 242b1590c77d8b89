using System.IO;

namespace WelroMex.Notifications
{
    internal class FileNotificationTemplate : INotificationTemplate
    {
        private readonly FileInfo _file;

        public FileNotificationTemplate(FileInfo file)
        {
            _file = file;
        }

        /// <summary>
        /// Opens the file read-only, shared for reading, so it throws if the file is
        /// missing.
        /// </summary>
        public Stream GetStream()
        {
            return _file.Open(FileMode.Open, FileAccess.Read, FileShare.Read);
        }
    }
}
