/*
 * Reads a file's history from the XML file beside it that has the same name with an .xml
 * extension, and turns each Event element into a typed history node. GetHistoryFor locates and
 * loads that file and reads the History element under its root. GetHistory parses the Event
 * elements, orders them by date and maps each action name, ignoring case, to an exception, upload,
 * approval, routing or unknown node. A missing side file or History element yields null rather
 * than an empty collection.
 */
namespace WelroMex.New_Business.Types.History
{
    using global::System;
    using global::System.Collections.Generic;
    using global::System.IO;
    using global::System.Linq;
    using global::System.Xml.Linq;

    using PriraTor.WebApps.FileSource.Directory;

    using JetBrains.Annotations;

    using New_Core.Interfaces.Types.History;
    using New_Core.Interfaces.Types.Files.History;

    using File.Directory;

    public class DirectoryFileXmlHistorySourceService : IHistorySourceService<DirectoryFile>
    {
        public IHistoryCollection GetHistoryFor(DirectoryFile file)
        {
            if (file == null)
            {
                throw new ArgumentNullException(nameof(file));
            }

            // For docs/scan.pdf this gives docs/scan.xml; a name without an extension just has
            // ".xml" appended.
            var xPath = Path.ChangeExtension(file.File.FullName, "xml");
            if (!global::System.IO.File.Exists(xPath))
            {
                return null;
            }

            var doc = XDocument.Load(xPath);
            // History must be a direct child of the root element, whatever the root's name.
            var sideByRootNode = doc.Root?.Element("History");
            return sideByRootNode != null
                ? HistoryCollection.FromNodes(GetHistory(sideByRootNode))
                : null;
        }

        /// <summary>
        /// Elements is called right away, so a null node throws at the call. Parsing, sorting and
        /// mapping are deferred until the result is enumerated and are repeated on each
        /// enumeration.
        /// </summary>
        public static IEnumerable<IHistoryNode<IHistoryEvent>> GetHistory([NotNull] XElement historyNode)
        {
            return historyNode.Elements("Event").Select(FileHistory.FromEventXml).OrderBy(e => e.DateTime).Select(ConvertHistoryToNodes);
        }

        private static IHistoryNode<IHistoryEvent> ConvertHistoryToNodes(FileHistory @event)
        {
            // Lowercasing with the invariant culture makes "Uploaded" and "UPLOAD" both match; a
            // null Action throws NullReferenceException.
            switch (@event.Action.ToLowerInvariant())
            {
                case "exceptioned":
                case "exception":
                    return new ExceptionedHistoryNode()
                    {
                        Comments = @event.Comments,
                        Timestamp = @event.DateTime,
                        User = @event.User
                    };
                case "uploaded":
                case "upload":
                    var uploadHistoryNode = new UploadHistoryNode
                    {
                        Comments = @event.Comments,
                        Timestamp = @event.DateTime,
                        User = @event.User,
                        Message = @event.UploadMessage
                    };
                    // Unlike the action, the upload state is compared case-sensitively, so
                    // "Success" maps to Unknown.
                    switch (@event.UploadState)
                    {
                        case "success":
                            uploadHistoryNode.Status = UploadHistoryStatus.Success;
                            break;
                        case "failed":
                            uploadHistoryNode.Status = UploadHistoryStatus.Failed;
                            break;
                        default:
                            uploadHistoryNode.Status = UploadHistoryStatus.Unknown;
                            break;
                    }
                    return uploadHistoryNode;
                // Submission and approval produce the same node type, so the two cannot be told
                // apart afterwards.
                case "submitted":
                case "submit":
                case "approved":
                case "approve":
                    return new ApprovedHistoryNode()
                    {
                        Comments = @event.Comments,
                        Timestamp = @event.DateTime,
                        User = @event.User
                    };
                case "route":
                case "routed":
                    return new RoutedHistoryNode
                    {
                        Comments = @event.Comments,
                        Timestamp = @event.DateTime,
                        User = @event.User
                    };
                // Unmatched actions keep none of their timestamp, user or comments; with a null
                // Timestamp they sort first when HistoryCollection orders nodes.
                default:
                    return new UnknownHistoryNode();
            }
        }
    }
}
