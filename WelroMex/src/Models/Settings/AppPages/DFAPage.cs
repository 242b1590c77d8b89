/*
 * Settings for a DFA page. They cover which field types the editor offers, the configured fields,
 * where submissions go (a directory or an email address), whether a PDF is produced and the output
 * configuration. OutputSettings carries artefact generators and output targets. Each abstract
 * configuration type exposes a constant TypeId string and lists its subclasses with XmlInclude, so
 * XML serialization can carry the concrete type.
 */
using System.Collections.Generic;
using WelroMex.Models.Administration;
using WelroMex.Models.Settings.Fields;
using WelroMex.New_Core.Interfaces.Internal;
using WelroMex.New_Core.Types;

namespace WelroMex.Models.Settings.AppPages
{
    public sealed class DFAPage : AppPage, IDFAPage
    {
        public DFAPage()
        {
            // In this constructor Permissions has not been set yet, so a new empty PermissionModel
            // is always created here.
            Permissions = Permissions ?? new Shared.PermissionModel();
            // These are the field type names this page offers for building forms. The list is
            // get-only, so it is the same for every DFA page.
            AvailableFields = new[]
            {
                new AvailableFieldModel("CustomField"),
                new AvailableFieldModel("GridField"),
                new AvailableFieldModel("LookupField"),
                new AvailableFieldModel("ImageField"),
                new AvailableFieldModel("UploadField"),
                new AvailableFieldModel("BrowseField"),
                new AvailableFieldModel("UserInfoField"),
                new AvailableFieldModel("ConnectorSearchField"),
                new AvailableFieldModel("ConnectorLookupField"),
                new AvailableFieldModel("PageSeperator"),
                new AvailableFieldModel("SignatureField"),
                new AvailableFieldModel("HtmlField")

            };
            PageType = PageType.DFA;
            Fields = new List<Field>();
        }
        
        public List<Field> Fields { get; set; }
        public OutputSettings OutputSettings { get; set; }
        public string SessionDirectory { get; set; }
        public DFADestination Destination { get; set; }
        public string EmailAddress { get; set; }
        public bool CreateNewAfterSubmission { get; set; }

        public IEnumerable<AvailableFieldModel> AvailableFields { get; }

        public bool GenerateNew { get; set; }
        /// <summary>
        /// PDF generation is on unless the stored settings turn it off.
        /// </summary>
        public bool GeneratePdf { get; set; } = true;
        public string SubmissionDirectory { get; set; }

        /// <summary>
        /// A named group of fields. Its Id defaults to a form derived from the name.
        /// </summary>
        public class Section
        {
            public List<Field> Fields { get; set; } = new List<Field>();

            public Section(string name, string id = null)
            {
                Name = name;
                // An explicit id wins. Otherwise "Contact Details" becomes "contact_details".
                Id = id ?? ParseNameForId(name);
            }

            private static string ParseNameForId(string name)
            {
                // Only spaces are replaced; other punctuation stays. A null name throws here.
                return name.Replace(' ', '_').ToLower();
            }

            public string Name { get; }
            public string Id { get; }
            public bool Optional { get; set; }
            public string Helptext { get; set; }
        }

        /// <summary>
        /// Chooses whether a submission goes to SubmissionDirectory or to EmailAddress.
        /// </summary>
        public enum DFADestination
        {
            SubmissionDirectory,
            EmailAddress,
        }
    }

    /// <summary>
    /// Both arrays default to empty, so a freshly built OutputSettings produces nothing until
    /// artefacts and outputs are added.
    /// </summary>
    public class OutputSettings
    {
        public ArtefactConfiguration[] Artefacts { get; set; } = new ArtefactConfiguration[0];
        public OutputConfiguration[] Outputs { get; set; } = new OutputConfiguration[0];
    }

    /// <summary>
    /// Each output target names the items to send through its Items array, and each item kind is
    /// told apart by its TypeId constant.
    /// </summary>
    [System.Xml.Serialization.XmlInclude(typeof(EmailOutputConfiguration))]
    [System.Xml.Serialization.XmlInclude(typeof(FilesystemOutputConfiguration))]
    public abstract class OutputConfiguration
    {
        public abstract string TypeId { get; }
    }

    [System.Xml.Serialization.XmlInclude(typeof(PdfArtefactConfiguration))]
    public abstract class ArtefactConfiguration
    {
        public abstract string TypeId { get; }
    }

    public class FilesystemOutputConfiguration : OutputConfiguration
    {
        public const string Name = "PriraTor.OutputConfiguration.Filesystem";
        public override string TypeId => Name;
        public string OutputDirectory { get; set; }
        public OutputItem[] Items { get; set; } = new OutputItem[0];
    }

    public class EmailOutputConfiguration : OutputConfiguration
    {
        public const string Name = "PriraTor.OutputConfiguration.Email";
        public override string TypeId => Name;
        public string ToAddress { get; set; }
        public OutputItem[] Items { get; set; } = new OutputItem[0];
    }

    [System.Xml.Serialization.XmlInclude(typeof(ArtefactOutputItem))]
    [System.Xml.Serialization.XmlInclude(typeof(MetadataOutputItem))]
    [System.Xml.Serialization.XmlInclude(typeof(BundleOutputItem))]
    public abstract class OutputItem
    {
        public abstract string TypeId { get; }
    }

    public class ArtefactOutputItem : OutputItem
    {
        public const string Name = "PriraTor.OutputItem.Artefact";
        public override string TypeId => Name;
        /// <summary>
        /// Lists the artefacts this item includes.
        /// </summary>
        public string[] Artefacts { get; set; }
    }

    public class MetadataOutputItem : OutputItem
    {
        public const string Name = "PriraTor.OutputItem.Metadata";
        public override string TypeId => Name;
        /// <summary>
        /// Chooses whether the metadata output includes history and info.
        /// </summary>
        public bool History { get; set; }
        public bool Info { get; set; }
    }

    public class BundleOutputItem : OutputItem
    {
        public const string Name = "PriraTor.OutputItem.Bundle";
        public override string TypeId => Name;
    }

    public class PdfArtefactConfiguration : ArtefactConfiguration
    {
        public const string Name = "PriraTor.ArtefactGenerator.Pdf";

        public override string TypeId => Name;
        /// <summary>
        /// When set, the PDF artefact gets an appendix for attachments.
        /// </summary>
        public bool AttachmentAppendix { get; set; }
    }
}
