/*
 * Holds two shapes of a form session. SessionInfoModel is the XML-serialised record that the save
 * handler reads from and rewrites to session.xml. DFASession exposes its values with setters
 * internal to this assembly.
 */
using System;
using System.IO;
using PriraTor.WebApps.Core.Metadata;
using WelroMex.New_Business.Commands.Artifacts;
using WelroMex.New_Business.Contexts.Pages;
using WelroMex.New_Business.Types.Templating;

namespace WelroMex.New_Business.Commands.Pages.DFA
{
    public class SessionInfoModel
    {
        public string Username { get; set; }
        public DateTime Created { get; set; }
        public DateTime LastAccessed { get; set; }
        public MetadataXmlSerializerProxy SavedMetadata { get; set; }
        public string Id { get; set; }
    }

    public class DFASession
    {
        public string Id { get; internal set; }

        public string Name { get; internal set; }

        public DateTime Created { get; internal set; }

        public DateTime LastAccessed { get; internal set; }

        public IMetadataCollection Metadata { get; internal set; }

        public FileInfo[] Files { get; internal set; }

        public string Username { get; internal set; }
    }
}
