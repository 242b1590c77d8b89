/*
 * Produces the XML document for a form file through a MediatR request and its handler. Handle
 * builds an EWA-File root with a version attribute, then appends three children in this order: a
 * FileInfo element from the command's file, the metadata XML written by a proxy serializer made by
 * the injected factory, and a History element. The History element holds a creation entry stamped
 * with the current UTC time and the user's name. The response keeps the finished XDocument and
 * writes it to a caller's stream on demand.
 */
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using System.Xml;
using System.Xml.Linq;
using WelroMex.Models.Settings.AppPages;
using WelroMex.New_Business.Commands.Artifacts;
using WelroMex.New_Business.Types.File.Directory;
using PriraTor.WebApps.Core.Grid.Types.Results;
using PriraTor.WebApps.Core.Metadata;
using PriraTor.WebApps.Core.Metadata.Grid;
using WelroMex.App_Start;
using WelroMex.Controllers.Upload;
using WelroMex.Extensions;
using WelroMex.Models.Settings.AppPages.Design.Data;
using WelroMex.New_Business.Metadata.Values;
using WelroMex.New_Core.Interfaces.Types.Files.History;
using MediatR;
using Newtonsoft.Json.Linq;
using Serilog;

namespace WelroMex.New_Business.Commands.Metadata.Xml {
    public class GenerateDfaXmlCommand : IRequest<IGenerateDfaXmlResponse> {
        public IFileInfo File { get; set; }

        public GenerateDfaXmlCommand(IMetadataCollection collection, IDFAPage page, IFileInfo file) {
            Collection = collection;
            File = file;
            Page = page;
        }

        public IMetadataCollection Collection { get; }

        public IDFAPage Page { get; }
    }

    public class GenerateXmlCommandHandler : IRequestHandler<GenerateDfaXmlCommand, IGenerateDfaXmlResponse> {
        private class GenerateDfaXmlResponse : IGenerateDfaXmlResponse {
            private readonly XDocument _document;

            public GenerateDfaXmlResponse(XDocument document) {
                _document = document;
            }

            /// <summary>
            /// Save runs synchronously; the completed task it returns only satisfies the
            /// asynchronous interface.
            /// </summary>
            public Task WriteTo(Stream stream) {
                _document.Save(stream);

                return Unit.Task;
            }
        }

        private readonly MetadataXmlSerializerProxy.Factory _metadataProxyFactory;

        private readonly ILogger _logger;
        private readonly System.Security.Principal.IPrincipal _user;

        public GenerateXmlCommandHandler(
            MetadataXmlSerializerProxy.Factory metadataProxyFactory,
            ILogger logger,
            System.Security.Principal.IPrincipal user
        ) {
            _metadataProxyFactory = metadataProxyFactory;
            _logger = logger;
            _user = user;
        }

        public Task<IGenerateDfaXmlResponse> Handle(GenerateDfaXmlCommand message, CancellationToken cancellationToken) {
            var document = new XDocument();
            var root = new XElement("EWA-File");
            root.Add(new XAttribute("version", "none"));
            root.Add(GetFileInfoNode(message));
            root.Add(GetMetadataNode(message.Collection));
            root.Add(GetNewHistoryNode(message));

            document.Add(root);

            return Task.FromResult((IGenerateDfaXmlResponse) new GenerateDfaXmlResponse(document));
        }

        private XNode GetMetadataNode(IMetadataCollection metadata) {
            using (var stream = new MemoryStream()) {
                // The writer must be disposed, which flushes its buffered output, before the
                // stream is rewound and read back.
                using (var writer = XmlWriter.Create(stream)) {
                    var serializer = _metadataProxyFactory(metadata);
                    serializer.WriteXml(writer);
                }

                stream.Position = 0;

                using (var reader = XmlReader.Create(stream)) {
                    // MoveToContent skips the XML declaration so that ReadFrom starts at the root
                    // element of the serialized metadata.
                    reader.MoveToContent();

                    // The node is fully read into memory before the stream is disposed, so the
                    // returned node does not depend on the stream.
                    return XNode.ReadFrom(reader);
                }
            }
        }

        private XNode GetNewHistoryNode(GenerateDfaXmlCommand message) {
            var serializer = new CreatedHistoryNode() {
                Timestamp = DateTime.UtcNow,
                User = _user.Identity.Name
            };

            var root = new XElement("History");

            using (var stringWriter = new MemoryStream()) {
                // Fragment conformance lets the history serializer write content without a single
                // document root, and the reader below accepts the same form.
                using (var writer = XmlWriter.Create(stringWriter, new XmlWriterSettings {ConformanceLevel = ConformanceLevel.Fragment})) {
                    serializer.WriteXml(writer);
                }

                stringWriter.Position = 0;

                using (var reader = XmlReader.Create(stringWriter, new XmlReaderSettings {ConformanceLevel = ConformanceLevel.Fragment})) {
                    reader.MoveToContent();

                    // ReadFrom reads only the first node after the current position, and that node
                    // becomes the History element's child.
                    root.Add(XNode.ReadFrom(reader));
                }
            }

            return root;
        }

        private XNode GetFileInfoNode(GenerateDfaXmlCommand message) {
            var xFile = new XElement("FileInfo");
            xFile.Add(new XElement("FileName", message.File.FileName));
            // This stamp uses the server's local time, while the history entry uses UTC.
            xFile.Add(new XElement("DateTimeProcessed", DateTime.Now));

            return xFile;
        }
    }
}
