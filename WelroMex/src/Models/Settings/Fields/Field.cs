/*
 * Abstract base of every page field, holding name, display text, order, validation and summary
 * settings; each subclass turns itself into an ItemMetaDataField.
 */
using System.Xml.Serialization;
using WelroMex.Models.Shared;

namespace WelroMex.Models.Settings.Fields
{
    /// <summary>
    /// XmlInclude lets XmlSerializer read and write these subclasses through Field-typed members
    /// such as List&lt;Field&gt;; a subclass left out of this list cannot be serialized through
    /// them.
    /// </summary>
    [XmlInclude(typeof (CustomField))]
    [XmlInclude(typeof (ExistingField))]
    [XmlInclude(typeof (LookupField))]
    [XmlInclude(typeof (MoveFileToField))]
    [XmlInclude(typeof (GridField))]
    [XmlInclude(typeof (ImageField))]
    [XmlInclude(typeof (UploadField))]
    [XmlInclude(typeof (UserInfoField))]
    [XmlInclude(typeof (BrowseField))]
    [XmlInclude(typeof (ConnectorSearchField))]
    [XmlInclude(typeof (ConnectorLookupField))]
    [XmlInclude(typeof (PageSeperator))]
    [XmlInclude(typeof (SignatureField))]
    [XmlInclude(typeof (HtmlField))]
    public abstract class Field
    {
        protected Field()
        {
            // DisplayOrder is always 0 when this runs, so every new field starts at int.MaxValue
            // until a value is assigned, for example during deserialization.
            if (DisplayOrder == 0)
            {
                DisplayOrder = int.MaxValue;
            }
        }

        public abstract ItemMetaDataField ToItemMetaDataField();

        // Properties
        public virtual string FieldName { get; set; }

        public string DisplayName { get; set; }

        public int DisplayOrder { get; set; }

        public bool ValidationMandatory { get; set; }

        public string ValidationRegex { get; set; }

        public string ValidationRegexMessage { get; set; }

        public bool ShowInSummary { get; set; }
    }
}
