using System.Xml.Serialization;
using PriraTor.WebApps.Administration.Pages.Indexing;

namespace PriraTor.WebApps.Administration.Infrastructure.Models.Pages.Indexing
{
    /// <summary>
    /// A custom column of an indexing page's detail list, stored with its kind (xsi:type).
    /// </summary>
    [XmlInclude(typeof(ActionColumn))]
    [XmlInclude(typeof(FileInformationColumn))]
    [XmlInclude(typeof(FieldColumn))]
    public abstract class CustomColumn : ICustomColumn
    {
    }

    public class ActionColumn : CustomColumn, IActionColumn
    {
    }

    public class FileInformationColumn : CustomColumn, IFileInformationColumn
    {
        public FileInformationType Information { get; set; }
    }

    /// <summary>
    /// Shows the value of the page field (id) Metadata.
    /// </summary>
    public class FieldColumn : CustomColumn, IMetadataColumn
    {
        public string Metadata { get; set; }
    }
}
