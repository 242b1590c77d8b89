using System.Linq;
using PriraTor.WebApps.Administration.Infrastructure.Models.Pages.Upload;
using PriraTor.WebApps.App.Upload;
using WelroMex.Administration;

namespace WelroMex.MVC.Pages.Upload
{
    /// <summary>
    /// Hands the upload service the folders of an upload page from the stored settings, read on
    /// every call so saved changes apply at once.
    /// </summary>
    public class SettingsUploadTargets : IUploadTargets
    {
        private readonly SettingsManager _settingsManager;

        public SettingsUploadTargets(SettingsManager settingsManager)
        {
            _settingsManager = settingsManager;
        }

        public UploadTarget For(string pageId)
        {
            var page = _settingsManager.Cached.AppPages.OfType<FUAPage>().FirstOrDefault(p => p.Id == pageId);
            if (page == null)
            {
                return null;
            }

            return new UploadTarget
            {
                SessionsDirectory = page.SessionsDirectory,
                CompletedDirectory = page.CompletedDirectory,
                KeepFileNames = page.KeepFileNameOnOutput
            };
        }
    }
}
