/*
 * Describes a forms page as kept in the settings: its fields, directories, saving and review
 * switches, sharing links and output settings, with payments added by the other part of the
 * partial class. OutputSettings pairs artefact generators, of which PDF is the one kind here, with
 * outputs (filesystem, e-mail and dispatch), and the filesystem and e-mail outputs each list
 * output items. The abstract bases carry XmlInclude attributes so XmlSerializer can write and read
 * each concrete kind, which is recorded as xsi:type. Each concrete kind also exposes its constant
 * Name as TypeId.
 */
using System.Collections.Generic;
using PriraTor.WebApps.Administration.Fields;
using PriraTor.WebApps.Administration.Infrastructure.Pages;
using PriraTor.WebApps.Administration.Pages.Forms;
using PriraTor.WebApps.Administration.Pages.Forms.Output;
using PriraTor.WebApps.Forms.Generators;
using PriraTor.WebApps.Forms.Generators.PDF;

namespace PriraTor.WebApps.Administration.Infrastructure.Models.Pages.Forms
{
    /// <summary>
    /// Adds no members; it joins the fielded-page and stored-page contracts so a forms page can be
    /// passed around as one type.
    /// </summary>
    public interface IDFAPage : IFieldedPage, IAppPage
    {
    }

    /// <summary>
    /// Forms page as stored in the settings.
    /// </summary>
    public partial class DFAPage : AppPage, IDFAPage
    {
        public DFAPage()
        {
            // IAppPage exposes PageType without a setter, so the constructor fixes the kind of
            // every forms page.
            PageType = PageType.DFAPage;
        }

        public List<Field> Fields { get; set; } = new List<Field>();
        public OutputSettings OutputSettings { get; set; } = new OutputSettings();
        public string SessionDirectory { get; set; }
        public string SubmissionDirectory { get; set; }

        /// <summary>
        /// The field whose value is the e-mail address of the form's contact.
        /// </summary>
        public string EmailAddress { get; set; }
        public bool CreateNewAfterSubmission { get; set; }
        public bool GenerateNew { get; set; }
        /// <summary>
        /// Defaults to true, so a stored page with no element for this setting keeps generating a
        /// PDF when XmlSerializer reads it, since the initialiser runs before elements are applied.
        /// </summary>
        public bool GeneratePdf { get; set; } = true;

        /// <summary>
        /// Only signed-in users may open the form.
        /// </summary>
        public bool RequiresAuthentication { get; set; }

        /// <summary>
        /// Users may save a form and come back to it.
        /// </summary>
        public bool EnableSaving { get; set; }

        /// <summary>
        /// Days a saved form is kept; 0 keeps it.
        /// </summary>
        public int SessionRetention { get; set; }

        public bool ReviewEnabled { get; set; }

        /// <summary>
        /// Base64 encoded style sheet for the form.
        /// </summary>
        public string CustomCss { get; set; }

        /// <summary>
        /// Links through which the form is shared, for example embedded in another site.
        /// </summary>
        public List<SharingLink> Links { get; set; } = new List<SharingLink>();
    }

    public class SharingLink
    {
        public System.Guid Id { get; set; }
        public string Url { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public bool Enabled { get; set; }
        public string Alias { get; set; }

        /// <summary>
        /// The page the form must be opened from, when set.
        /// </summary>
        public string ReferrerCheck { get; set; }
        public bool RequireToken { get; set; }
        public bool Public { get; set; }

        /// <summary>
        /// Base64 encoded style sheet used through this link.
        /// </summary>
        public string CustomCss { get; set; }
    }

    public class OutputSettings
    {
        /// <summary>
        /// Both arrays start empty rather than null, so a newly created settings object can be
        /// enumerated straight away.
        /// </summary>
        public ArtefactConfiguration[] Artefacts { get; set; } = new ArtefactConfiguration[0];
        public OutputConfiguration[] Outputs { get; set; } = new OutputConfiguration[0];
    }

    /// <summary>
    /// XmlSerializer can only write or read an element of this abstract type as one of the kinds
    /// listed here; a new output class needs its own XmlInclude entry.
    /// </summary>
    [System.Xml.Serialization.XmlInclude(typeof(EmailOutputConfiguration))]
    [System.Xml.Serialization.XmlInclude(typeof(FilesystemOutputConfiguration))]
    [System.Xml.Serialization.XmlInclude(typeof(DispatchOutputConfiguration))]
    public abstract class OutputConfiguration : IOutput
    {
        public abstract string TypeId { get; }
    }

    /// <summary>
    /// Only the PDF generator is listed, so it is the only artefact kind that can be serialized.
    /// </summary>
    [System.Xml.Serialization.XmlInclude(typeof(PdfArtefactConfiguration))]
    public abstract class ArtefactConfiguration : IGenerator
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

    public partial class EmailOutputConfiguration : OutputConfiguration
    {
        public const string Name = "PriraTor.OutputConfiguration.Email";
        public override string TypeId => Name;
        public string ToAddress { get; set; }
        public OutputItem[] Items { get; set; } = new OutputItem[0];
    }

    /// <summary>
    /// Same rule as for outputs: every item kind stored in an Items array must appear in this list.
    /// </summary>
    [System.Xml.Serialization.XmlInclude(typeof(ArtefactOutputItem))]
    [System.Xml.Serialization.XmlInclude(typeof(MetadataOutputItem))]
    [System.Xml.Serialization.XmlInclude(typeof(BundleOutputItem))]
    public abstract class OutputItem : IOutputItem
    {
        public abstract string TypeId { get; }
    }

    public partial class ArtefactOutputItem : OutputItem
    {
        public const string Name = "PriraTor.OutputItem.Artefact";
        public override string TypeId => Name;
        public string[] Artefacts { get; set; }
    }

    public class MetadataOutputItem : OutputItem
    {
        public const string Name = "PriraTor.OutputItem.Metadata";
        public override string TypeId => Name;
        public bool History { get; set; }
        public bool Info { get; set; }
    }

    /// <summary>
    /// Has no settings of its own; only its kind is stored.
    /// </summary>
    public class BundleOutputItem : OutputItem
    {
        public const string Name = "PriraTor.OutputItem.Bundle";
        public override string TypeId => Name;
    }

    /// <summary>
    /// Also implements IPdfGenerator, so the stored settings can be handed straight to PDF
    /// generation code that expects that interface.
    /// </summary>
    public class PdfArtefactConfiguration : ArtefactConfiguration, IPdfGenerator
    {
        public const string Name = "PriraTor.ArtefactGenerator.Pdf";

        public override string TypeId => Name;
        public bool AttachmentAppendix { get; set; }
        public bool IncludeUnmatchedMetadata { get; set; }
    }
}
