/*
 * Describes one search parameter by name, id and type. The nested Types struct groups the
 * lowercase string constants available for Type.
 */
namespace WelroMex.API.Pages.Indexing.Models
{
    public class SearchParameter
    {
        public string Name { get; set; }
        public string Id { get; set; }
        public string Type { get; set; }

        public struct Types
        {
            public const string Metadata = "metadata";
            public const string File = "file";
            public const string History = "history";
            public const string Attachment = "attachment";
        }
    }
}
