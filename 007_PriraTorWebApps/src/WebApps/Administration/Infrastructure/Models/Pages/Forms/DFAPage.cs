using System.Collections.Generic;
using PriraTor.WebApps.Administration.Fields;
using PriraTor.WebApps.Administration.Infrastructure.Pages;

namespace PriraTor.WebApps.Administration.Infrastructure.Models.Pages.Forms
{
    public interface IDFAPage : IFieldedPage, IAppPage
    {
    }

    /// <summary>
    /// Forms page as stored in the settings.
    /// </summary>
    public class DFAPage : AppPage, IDFAPage
    {
        public DFAPage()
        {
            PageType = PageType.DFAPage;
        }

        public List<Field> Fields { get; set; } = new List<Field>();
        public OutputSettings OutputSettings { get; set; } = new OutputSettings();
        public string SessionDirectory { get; set; }
        public string SubmissionDirectory { get; set; }
        public string EmailAddress { get; set; }
        public bool CreateNewAfterSubmission { get; set; }
        public bool GenerateNew { get; set; }
        public bool GeneratePdf { get; set; } = true;
    }

    public class OutputSettings
    {
        public ArtefactConfiguration[] Artefacts { get; set; } = new ArtefactConfiguration[0];
        public OutputConfiguration[] Outputs { get; set; } = new OutputConfiguration[0];
    }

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
        public string[] Artefacts { get; set; }
    }

    public class MetadataOutputItem : OutputItem
    {
        public const string Name = "PriraTor.OutputItem.Metadata";
        public override string TypeId => Name;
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
        public bool AttachmentAppendix { get; set; }
    }
}
