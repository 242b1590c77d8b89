/*
 * XML metadata settings; MetadataPath, when set, is an XPath selecting the metadata elements.
 */
namespace WelroMex.New_Business.Types.Metadata
{
    using WelroMex.New_Core.Interfaces.Types.Metadata;

    public class XmlMetadataSettings : IMetadataSettings
    {
        public string MetadataPath { get; set; }

        public string Type { get; } = "xml";
    }
}
