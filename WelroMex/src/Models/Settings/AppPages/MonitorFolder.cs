/*
 * Settings for a page that watches folders. It holds the folders to monitor, excluded file types,
 * an auto-refresh interval and whether downloads are allowed. Each MonitorFolder carries a display
 * order.
 */
using System.Collections.Generic;
using WelroMex.Models.Administration;

namespace WelroMex.Models.Settings.AppPages
{
    public class MTFPage : AppPage
    {
        public MTFPage()
        {
            PageType = PageType.MTF;
            FoldersToMonitor = new List<MonitorFolder>();
        }

        public List<MonitorFolder> FoldersToMonitor { get; set; }
        public string ExcludedFileTypes { get; set; }
        public int AutoRefreshPageSeconds { get; set; }
        public bool AllowDownloadingFiles { get; set; }
    }

    public class MonitorFolder
    {
        public string FolderName { get; set; }
        public string DisplayName { get; set; }
        public string FolderLocation { get; set; }
        public int DisplayOrder { get; set; }

        public MonitorFolder()
        {
            // At construction DisplayOrder is always 0, so it always becomes int.MaxValue. A
            // serializer that sets the property afterwards replaces it.
            if (DisplayOrder == 0)
                DisplayOrder = int.MaxValue;
        }

        /// <summary>
        /// Despite the parameter name, this overwrites this instance with the argument's four
        /// values and returns this, so calls can be chained.
        /// </summary>
        public MonitorFolder Update(MonitorFolder existingMonitorFolder)
        {
            FolderName = existingMonitorFolder.FolderName;
            DisplayName = existingMonitorFolder.DisplayName;
            FolderLocation = existingMonitorFolder.FolderLocation;
            DisplayOrder = existingMonitorFolder.DisplayOrder;
            return this;
        }
    }
}
