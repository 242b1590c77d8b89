namespace PriraTor.WebApps.Administration.Fields
{
    /// <summary>
    /// A field whose choices come from a database query.
    /// </summary>
    public class LookupField : Field
    {
        public enum LookupType
        {
            TextBox,
            DropDown,
            RadioButton,
            CheckBox,
            MultipleSelect
        }

        public LookupType FieldType { get; set; }
        public string ProviderName { get; set; }
        public string ConnectionString { get; set; }
        public string Query { get; set; }
    }
}
