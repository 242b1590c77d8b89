using System;
using System.IO;
using System.IO.Abstractions;
using System.Threading;
using System.Threading.Tasks;
using System.Web.Hosting;
using System.Xml.Serialization;
using PriraTor.WebApps.Administration.Infrastructure.Models;
using Serilog;

namespace WelroMex.Administration
{
    /// <summary>
    /// Loads and saves the site settings (settings.xml). Cached holds the settings last loaded;
    /// callers change it in place and then call Save. A missing settings file starts from the
    /// default settings file, or from empty settings when that is missing too. Each save first
    /// copies the current file into the backup folder.
    /// </summary>
    public class SettingsManager
    {
        private static readonly XmlSerializer Serializer = new XmlSerializer(typeof(SettingsModel));

        private readonly ILogger _logger = Log.ForContext<SettingsManager>();
        private readonly string _settingsPath;
        private readonly string _backupPath;
        private readonly IFileSystem _fileSystem;
        private readonly string _defaultSettingsPath;
        private readonly SemaphoreSlim _lock = new SemaphoreSlim(1, 1);

        public SettingsManager(string settingsPath, string backupPath, IFileSystem fileSystem, string defaultSettingsPath)
        {
            _settingsPath = settingsPath;
            _backupPath = backupPath;
            _fileSystem = fileSystem;
            _defaultSettingsPath = defaultSettingsPath;
        }

        public SettingsModel Cached { get; private set; }

        public async Task Load()
        {
            await _lock.WaitAsync().ConfigureAwait(false);
            try
            {
                var path = resolve(_settingsPath);
                if (!_fileSystem.File.Exists(path))
                {
                    var defaults = resolve(_defaultSettingsPath);
                    _logger.Information("Settings file {path} not found, starting from {defaults}", path, defaults);
                    var settings = _fileSystem.File.Exists(defaults) ? read(defaults) : new SettingsModel();
                    write(settings, path);
                }

                Cached = read(path);
                _logger.Debug("Loaded settings from {path}", path);
            }
            finally
            {
                _lock.Release();
            }
        }

        public async Task Save()
        {
            await _lock.WaitAsync().ConfigureAwait(false);
            try
            {
                var path = resolve(_settingsPath);
                if (_fileSystem.File.Exists(path))
                {
                    var backupFolder = resolve(_backupPath);
                    _fileSystem.Directory.CreateDirectory(backupFolder);
                    var backup = _fileSystem.Path.Combine(backupFolder, $"settings-{DateTime.UtcNow:yyyyMMddHHmmssfff}.xml");
                    _fileSystem.File.Copy(path, backup, true);
                }

                write(Cached, path);
                _logger.Debug("Saved settings to {path}", path);
            }
            finally
            {
                _lock.Release();
            }
        }

        private SettingsModel read(string path)
        {
            using (var stream = _fileSystem.File.OpenRead(path))
            {
                return (SettingsModel)Serializer.Deserialize(stream);
            }
        }

        private void write(SettingsModel settings, string path)
        {
            var folder = _fileSystem.Path.GetDirectoryName(path);
            if (!string.IsNullOrEmpty(folder))
            {
                _fileSystem.Directory.CreateDirectory(folder);
            }

            // Written to a temporary file first, so a failed write leaves the old settings whole.
            var temporary = path + ".tmp";
            using (var stream = _fileSystem.File.Create(temporary))
            {
                Serializer.Serialize(stream, settings);
            }

            if (_fileSystem.File.Exists(path))
            {
                _fileSystem.File.Delete(path);
            }
            _fileSystem.File.Move(temporary, path);
        }

        /// <summary>
        /// App-relative ("~/") paths resolve against the site; outside a hosted site they resolve
        /// against the application base folder.
        /// </summary>
        private static string resolve(string path)
        {
            if (path == null || !path.StartsWith("~"))
            {
                return path;
            }

            return HostingEnvironment.MapPath(path)
                   ?? Path.Combine(AppDomain.CurrentDomain.BaseDirectory, path.TrimStart('~', '/').Replace('/', Path.DirectorySeparatorChar));
        }
    }
}
