/*
 * Writes a finished bundle into a configured directory in up to three forms. OutputAsync resolves
 * the configured directory path and gets the file source service for that location. It creates the
 * directory container if it is missing. It then checks the configuration's Items for a
 * BundleOutputItem, an ArtefactOutputItem and a MetadataOutputItem. Each item present produces a
 * file named after the bundle's Id: an exported .ewb bundle, the bundle's first .pdf artefact, or
 * an XML form of its metadata. ArtefactInfo is an immutable holder for an artefact's name, tool
 * and type.
 */
using PriraTor.WebApps.FileSource;
using PriraTor.WebApps.FileSource.Directory;
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Serialization;
using WelroMex.Models.Settings.AppPages;
using WelroMex.New_Business.Commands.Artifacts;
using WelroMex.New_Business.Commands.Pages.Shared.Bundle;
using WelroMex.New_Business.Helpers.Path;
using WelroMex.New_Business.Types.Form.Bundle;

namespace WelroMex.New_Business.Pages.DFA.Commands
{
    internal class FilesystemOutputStrategy : IDfaOutputStrategy
    {
        public FilesystemOutputStrategy(IBundleExporter bundleExporter,
            IFileSourceServiceLocator sourceServiceResolver, FilesystemOutputConfiguration configuration,
            IPathResolverHelper pathResolver)
        {
            _bundleExporter = bundleExporter;
            _sourceServiceResolver = sourceServiceResolver;
            _configuration = configuration;
            _pathResolver = pathResolver;
        }

        private IBundleExporter _bundleExporter;

        private IFileSourceServiceLocator _sourceServiceResolver;

        private FilesystemOutputConfiguration _configuration;

        private IPathResolverHelper _pathResolver;

        /// <inheritdoc />
        public async Task OutputAsync(IBundle bundle, IDFAPage page, CancellationToken ct)
        {
            // The configured OutputDirectory is passed through the path resolver before it becomes
            // the DirectoryFileSource location.
            DirectoryFileSource outputLocation =
                new DirectoryFileSource(_pathResolver.Resolve(_configuration.OutputDirectory));

            IFileSourceService outputSourceService =
                _sourceServiceResolver.For<DirectoryFileSource>(outputLocation);

            IContainer outputDirectory =
                outputSourceService.ResolveStructure(outputLocation);

            if (!outputDirectory.Exists)
            {
                // Creating the container first gives the CreateFile calls below a directory to
                // write into.
                outputSourceService.CreateContainer(outputDirectory);
            }

            var outputs = _configuration.Items;

            // SingleOrDefault throws InvalidOperationException when the configuration holds more
            // than one BundleOutputItem, so each of the three output kinds may appear at most
            // once.
            if (outputs.OfType<BundleOutputItem>().SingleOrDefault() != null)
            {
                // Example: with all three items configured, a bundle whose Id is abc produces
                // abc.ewb, abc.pdf and abc.xml side by side.
                var outputBundle = outputSourceService.CreateFile(outputDirectory, bundle.Info.Id + ".ewb");

                using (outputBundle)
                {
                    await _bundleExporter.Export(bundle, new ZipBundleExportConfiguration(outputBundle.Data), ct);
                    // Persist runs after the exporter has finished writing to Data and before the
                    // using block disposes the file.
                    await outputBundle.Persist();
                }
            }

            if (outputs.OfType<ArtefactOutputItem>().SingleOrDefault() != null)
            {
                var outputBundle = outputSourceService.CreateFile(outputDirectory, bundle.Info.Id + ".pdf");

                using (outputBundle)
                {
                    // Only the first artefact whose name ends in .pdf is written, using a
                    // case-sensitive match. If none matches, the null-conditional skips WriteTo
                    // and no data is written, but Persist still runs.
                    bundle.Artefacts.FirstOrDefault(a => a.Info.Name.EndsWith(".pdf"))?.WriteTo(outputBundle.Data);

                    await outputBundle.Persist();
                }
            }

            if (outputs.OfType<MetadataOutputItem>().SingleOrDefault() != null)
            {
                var outputBundle = outputSourceService.CreateFile(outputDirectory, bundle.Info.Id + ".xml");

                using (outputBundle)
                {
                    // XmlSerializer cannot serialize an interface type, so the IMetadataCollection
                    // is wrapped in MetadataXmlSerializerProxy before it is written to Data.
                    var serializer = new XmlSerializer(typeof(MetadataXmlSerializerProxy));
                    serializer.Serialize(outputBundle.Data, new MetadataXmlSerializerProxy(bundle.Metadata));

                    await outputBundle.Persist();
                }
            }
        }
    }

    internal class ArtefactInfo : IArtefactInfo
    {
        /// <summary>
        /// The constructor takes its arguments in the order name, tool, type, which differs from
        /// the order in which the properties are assigned.
        /// </summary>
        public ArtefactInfo(string name, string tool, string type)
        {
            Name = name;
            Type = type;
            Tool = tool;
        }

        /// <inheritdoc />
        public string Name { get; }

        /// <inheritdoc />
        public string Description { get; }

        /// <inheritdoc />
        public DateTime Generated { get; }

        /// <inheritdoc />
        public string Type { get; }

        /// <inheritdoc />
        public string Tool { get; }
    }
}
