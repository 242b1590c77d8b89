using System.Linq;
using WelroMex.Interfaces.Services;
using WelroMex.Models.Settings.AppPages;
using WelroMex.New_Core.Types.Internal;

namespace WelroMex.New_Business.Repositories.Scanner
{
    /// <summary>
    /// The scanner instances configured on the web scanning pages, each with the temporary folder
    /// of its page.
    /// </summary>
    public class ScannerInstanceRepository
    {
        private readonly IPageService _pageService;

        public ScannerInstanceRepository(IPageService pageService)
        {
            _pageService = pageService;
        }

        /// <summary>
        /// The instance with this id, or null when no web scanning page has it.
        /// </summary>
        public ScannerInstance GetInstance(string instanceId)
        {
            return _pageService.GetPages()
                .OfType<WSAPage>()
                .Where(page => page.Instance != null || page.Instances != null)
                .AsEnumerable()
                .SelectMany(page => page.GetScanners())
                .FirstOrDefault(instance => instance.Id == instanceId);
        }
    }
}
