using System.Xml.Serialization;
using PriraTor.WebApps.Administration.Fields.Integration;

namespace PriraTor.WebApps.Administration.Fields
{
    /// <summary>
    /// A configured page field. XmlSerializer can only store derived types listed here.
    /// </summary>
    [XmlInclude(typeof(CustomField))]
    [XmlInclude(typeof(ExistingField))]
    [XmlInclude(typeof(LookupField))]
    [XmlInclude(typeof(GridField))]
    [XmlInclude(typeof(ImageField))]
    [XmlInclude(typeof(UploadField))]
    [XmlInclude(typeof(UserInfoField))]
    [XmlInclude(typeof(PageSeperator))]
    [XmlInclude(typeof(SignatureField))]
    [XmlInclude(typeof(HtmlField))]
    [XmlInclude(typeof(DateField))]
    [XmlInclude(typeof(ConnectorSearchField))]
    [XmlInclude(typeof(ConnectorLookupField))]
    [XmlInclude(typeof(BrowseField))]
    [XmlInclude(typeof(IntegrationFindField))]
    [XmlInclude(typeof(PaymentField))]
    [XmlInclude(typeof(MoveFileToField))]
    public abstract class Field
    {
        protected Field()
        {
            DisplayOrder = int.MaxValue;
        }

        /// <summary>
        /// The field's identifier within its page.
        /// </summary>
        public virtual string FieldName { get; set; }

        public string DisplayName { get; set; }

        public int DisplayOrder { get; set; }

        public bool ValidationMandatory { get; set; }

        public string ValidationRegex { get; set; }

        public string ValidationRegexMessage { get; set; }

        public bool ShowInSummary { get; set; }

        /// <summary>
        /// A disabled field stays configured but is not shown or filled in.
        /// </summary>
        public bool Disabled { get; set; }
    }
}
