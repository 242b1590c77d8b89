using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Web.Hosting;
using PriraTor.WebApps.Administration.Infrastructure.Models.Pages.WebScanner;
using WelroMex.Pages;
using ScannerInstance = WelroMex.New_Core.Types.Internal.ScannerInstance;
using InstanceSetting = WelroMex.New_Core.Types.Internal.InstanceSetting;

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
                .SelectMany(GetScanners)
                .FirstOrDefault(instance => instance.Id == instanceId);
        }

        /// <summary>
        /// The scanners of a page (its single Instance when set, else its Instances), with the
        /// page's temporary folder.
        /// </summary>
        private static IEnumerable<ScannerInstance> GetScanners(WSAPage page)
        {
            return (page.Instance == null ? page.Instances : new[] { page.Instance }).Select(i => new ScannerInstance
            {
                Id = i.Id,
                TypeId = i.TypeId,
                Address = i.Address,
                Username = i.Username,
                Settings = (i.Settings ?? new WebScannerInstanceSetting[0])
                    .Select(s => new InstanceSetting { Key = s.Key, Value = s.Value }).ToArray(),
                Name = i.Name,
                Description = i.Description,
                TempPath = new DirectoryInfo(MapPath(page.TempPath))
            });
        }

        /// <summary>
        /// The site folder of a path such as "~/App_Data/scans"; where the request's context is not at
        /// hand (after an await on a host that does not carry it), against the application folder.
        /// </summary>
        private static string MapPath(string path)
        {
            return HostingEnvironment.MapPath(path)
                   ?? Path.Combine(AppDomain.CurrentDomain.BaseDirectory, path.TrimStart('~', '/').Replace('/', Path.DirectorySeparatorChar));
        }
    }
}
