using WelroMex.New_Business.Commands.Artifacts;

namespace WelroMex.New_Business.Types.Form.Template
{
    /// <summary>
    /// A user's saved form template: the metadata of a forms page filled in ahead, kept as
    /// App_Data/DFA/Templates/{Id}/template.xml. Only its owner (User) lists, uses or deletes it.
    /// </summary>
    public class FormTemplate
    {
        public string Id { get; set; }

        /// <summary>
        /// The id of the forms page the template fills in.
        /// </summary>
        public string PageId { get; set; }

        public string Name { get; set; }

        /// <summary>
        /// The name of the user who owns the template.
        /// </summary>
        public string User { get; set; }

        public MetadataXmlSerializerProxy Metadata { get; set; }
    }
}
