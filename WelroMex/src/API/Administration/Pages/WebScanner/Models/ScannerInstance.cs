/*
 * Describes one scanner instance: type, address, login user name, display name, description,
 * temporary path and a list of key/value settings.
 */
namespace WelroMex.API.Administration.Pages.WebScanner.Models
{
    public class ScannerInstance
    {
        public string Id { get; set; }

        public string TypeId { get; set; }

        public string Address { get; set; }

        public string Username { get; set; }

        public InstanceSetting[] Settings { get; set; }

        public string Name { get; set; }

        public string Description { get; set; }

        public string TempPath { get; set; }
    }
}
