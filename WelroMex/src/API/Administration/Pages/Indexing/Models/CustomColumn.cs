using Newtonsoft.Json;
using WelroMex.Util.Serialization.Json;

namespace WelroMex.API.Administration.Pages.Indexing.Models
{
    /// <summary>
    /// A custom column of the detail list; "type" is "action", "fileInfo" or "metadata".
    /// </summary>
    [JsonConverter(typeof(CustomColumnConverter))]
    public abstract class CustomColumn
    {
        public abstract string Type { get; }
    }

    public class ActionColumn : CustomColumn
    {
        public override string Type => "action";
    }

    public class FileInformationColumn : CustomColumn
    {
        public override string Type => "fileInfo";

        public FileInformationType Information { get; set; }
    }

    /// <summary>
    /// Shows the value of the page field (id) Metadata.
    /// </summary>
    public class FieldColumn : CustomColumn
    {
        public override string Type => "metadata";

        public string Metadata { get; set; }
    }

    public class CustomColumnConverter : DiscriminatorConverter<CustomColumn>
    {
        public CustomColumnConverter() : base(null)
        {
            AddMap<ActionColumn>("action");
            AddMap<FileInformationColumn>("fileInfo");
            AddMap<FieldColumn>("metadata");
        }
    }
}
