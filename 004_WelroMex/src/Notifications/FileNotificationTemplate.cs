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
        /// Opens the file read-write with the default share mode, so it throws if the file is
        /// missing.
        /// </summary>
        public Stream GetStream()
        {
            return _file.Open(FileMode.Open);
        }
    }
}
