/*
 * Reads and writes the migration version as the Migration child of the root element in
 * App_Data/settings.xml, whose path the injected resolver supplies. CurrentVersion returns that
 * value, or null when the file or element is missing. Update loads the same file, checks that the
 * root is SettingsModel, sets the element and rewrites the file in place. Each call opens the file
 * again; nothing is cached between calls.
 */
using System.IO;
using System.Xml;
using System.Xml.Linq;
using PriraTor.Migrations.Runners;
using PriraTor.WebApps.Common.Infrastructure.Filesystem;
using Serilog;

namespace PriraTor.WebApps.Administration.Infrastructure.Legacy.Migrations
{
    /// <summary>
    /// Provides version resolution for the Administration website
    /// </summary>
    /// <remarks>
    /// Currently reads settings.xml to retrieve the migration id directly. This may change with new versions
    /// </remarks>
    public class AdministrationVersionResolver : IMigrationVersionResolver
    {
        private readonly IPathResolverHelper _resolver;
        private readonly ILogger _logger = Log.ForContext<AdministrationVersionResolver>();
        public AdministrationVersionResolver(IPathResolverHelper resolver)
        {
            _resolver = resolver;
        }


        public string CurrentVersion()
        {
            _logger.Debug("Attempting to resolve version");

            // A missing file or element gives null, but a file that exists and is not well-formed
            // XML throws from XDocument.Load.
            if(tryGet_3_0_0(out var version))
                return version;

            return null;
        }

        private bool tryGet_3_0_0(out string version)
        {
            _logger.Debug("Attempting to get 3.0.0 style version");
            version = null;
            // This is the same path as in save_3_0_0, so reads and writes go to one file.
            var file = _resolver.Resolve("~/App_Data/settings.xml");
            _logger.Debug("XML File: {filePath}", file);
            if (!File.Exists(file))
            {
                _logger.Debug("Settings file not found");
                return false;
            }

            XDocument xml;
            using (var fs = new FileStream(
                file,
                FileMode.Open))
            {
                _logger.Debug("Loading XML Document to retrieve version");
                xml = XDocument.Load(fs);
            }

            dumpXmlToLog(xml);

            // The null-conditional steps give null when there is no root or no Migration child; an
            // empty Migration element gives "" and still counts as found.
            version = xml.Root?.Element("Migration")?.Value;

            var foundVersion = version != null;
            if (foundVersion)
                _logger.Debug("Found migration {migration}", version);
            return foundVersion;
        }

        private void dumpXmlToLog(XDocument xml)
        {
            // The guard means the whole document is serialized only when Verbose logging is on.
            if (_logger.IsEnabled(Serilog.Events.LogEventLevel.Verbose))
                _logger.Verbose("XML:\n{xml}", xml.ToString());
        }

        public void Update(string value)
        {
            _logger.Debug("Attempting to update migration version");
            save_3_0_0(value);
        }

        private void save_3_0_0(string value)
        {
            _logger.Debug("Attempting to save 3.0.0 style version");
            var file = _resolver.Resolve("~/App_Data/settings.xml");
            _logger.Debug("XML File path: {filePath}", file);
            if (!File.Exists(file))
            {
                _logger.Warning("XML File not found");
                // Unlike the read path, which returns false, writing never creates a missing file
                // and throws instead.
                throw new FileNotFoundException("Could not find XML file to write", file);
            }

            XDocument xml;
            using (var fs = new FileStream(
                file,
                FileMode.Open))
            {
                xml = XDocument.Load(fs);
            }

            dumpXmlToLog(xml);

            _logger.Debug("Checking root node existence");
            // Only the local name is compared, so a namespaced SettingsModel root also passes.
            if (xml.Root?.Name.LocalName != "SettingsModel")
                throw new XmlException($@"Failed to find expected root node ""SettingsModel"". Found {xml.Root.Name} instead");

            _logger.Debug("Writing migration version to XML");
            // SetElementValue replaces the value of the first Migration child or adds one; a null
            // value removes the element.
            xml.Root.SetElementValue("Migration", value);

            _logger.Debug("Saving to filesystem");
            using (var fs = new FileStream(
                file,
                FileMode.Truncate))
            {
                xml.Save(fs);
            }
        }
    }
}
