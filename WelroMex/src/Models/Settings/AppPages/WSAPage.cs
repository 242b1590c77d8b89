/*
 * Settings for a WSA scanning page: a temporary path, a target page, one or several scanner
 * instances and whether to open the target. GetScanners yields the scanner instances with their
 * temporary directory filled in.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Web.Hosting;
using WelroMex.New_Core.Types;
using WelroMex.New_Core.Types.Internal;

namespace WelroMex.Models.Settings.AppPages
{
    public class WSAPage : AppPage
    {
        public WSAPage()
        {
            PageType = PageType.WSA;
        }

        public string TempPath { get; set; }
        public string TargetPageId { get; set; }
        public ScannerInstance Instance { get; set; }
        public ScannerInstance[] Instances { get; set; }
        public bool OpenTarget { get; set; }

        public IEnumerable<ScannerInstance> GetScanners()
        {
            // A single Instance takes precedence over the Instances array. Select is lazy, so
            // TempPath is mapped from the virtual path and assigned to the instances each time the
            // result is enumerated, which needs a hosting environment.
            return (Instance == null ? Instances : new []{Instance}).Select(i =>
            {
                i.TempPath = new DirectoryInfo(HostingEnvironment.MapPath(TempPath));
                return i;
            });
        }
    }
    public class WsaScanner
    {
        public string Id { get; set; }
        public string Name { get; set; }
    }
    public class ScanControlSettingModel
    {
        public ScanControlSettingModel()
        {
            // Configuration starts as an empty array, never null.
            Configuration = Enumerable.Empty<ScanSettingValue>().ToArray();
        }
        public string Type { get; set; }
        public string Url { get; set; }
        public bool UseLoggedInUser { get; set; }
        public string Username { get; set; }
        public ScanSettingValue[] Configuration { get; set; }
        public string Id { get; set; }
        public string Name { get; set; }
    }
    public class ScanSettingValue
    {
        public string Id { get; set; }
        public string Value { get; set; }
    }
}
