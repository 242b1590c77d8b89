using System;
using System.Xml.Serialization;
using PriraTor.WebApps.Administration.Pages.Indexing.Processing;

namespace PriraTor.WebApps.Administration.Infrastructure.Models.Pages
{
    /// <summary>
    /// Where an indexing action sends an item. Each kind is one output stage of the action.
    /// </summary>
    [XmlInclude(typeof(UploadConfiguration))]
    [XmlInclude(typeof(DirectoryConfiguration))]
    [XmlInclude(typeof(IndexingConfiguration))]
    [XmlInclude(typeof(PriraTorConfiguration))]
    public abstract class SubmitConfiguration
    {
        /// <summary>
        /// Identifies the stage this configuration runs as; given on first use when missing.
        /// </summary>
        public Guid Id { get; set; }

        /// <summary>
        /// Not stored; the concrete type, via xsi:type, records the kind.
        /// </summary>
        [XmlIgnore]
        public abstract string Type { get; }

        /// <summary>
        /// Which metadata and queues go with the output.
        /// </summary>
        public OutputSelection Selected { get; set; }
    }

    public class DirectoryConfiguration : SubmitConfiguration
    {
        public override string Type => "directory";
        public string Directory { get; set; }
        public string Filename { get; set; }
        public bool UniqueFilename { get; set; }
        public bool IncludeMetadata { get; set; }
    }

    public class IndexingConfiguration : SubmitConfiguration
    {
        public override string Type => "indexing";
        public string PageId { get; set; }
        public string QueueId { get; set; }
        public string QueueName { get; set; }
        public string QueueTypeId { get; set; }
    }

    public class PriraTorConfiguration : SubmitConfiguration
    {
        public override string Type => "priraTor";
        public Guid InstanceId { get; set; }
        public Guid RouteId { get; set; }
        public string RouteName { get; set; }
    }

    public class UploadConfiguration : SubmitConfiguration
    {
        public override string Type => "upload";
        public UploadFunctionSettings Settings { get; set; } = new UploadFunctionSettings();
        public UploadNamingSettings Naming { get; set; } = new UploadNamingSettings();
    }

    public class UploadFunctionSettings : PriraTor.WebApps.Administration.Integrations.IntegrationFunctionSettings
    {
        public string ActionId { get; set; }
        public IntegrationSetting[] BuiltIn { get; set; } = new IntegrationSetting[0];
        public IntegrationSetting[] Upload { get; set; } = new IntegrationSetting[0];
        public IntegrationSetting[] Custom { get; set; } = new IntegrationSetting[0];
    }

    public class IntegrationSetting
    {
        public string Id { get; set; }
        public string Value { get; set; }
    }

    public class UploadNamingSettings
    {
        public string Subject { get; set; }
        public string Artefacts { get; set; }
        public string Attachments { get; set; }
    }
}
