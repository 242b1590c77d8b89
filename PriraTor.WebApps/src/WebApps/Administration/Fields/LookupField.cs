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
        public string ValidationMessage { get; set; }

        /// <summary>
        /// Runs the query again when a field it refers to changes.
        /// </summary>
        public bool AutoRefresh { get; set; }
        public bool ExcludeExistingValueOnRefresh { get; set; }
        public bool DisplayInline { get; set; }
        public bool ReadOnly { get; set; }
        public bool AutoComplete { get; set; }

        /// <summary>
        /// The field is invalid while the query returns nothing.
        /// </summary>
        public bool RequireResults { get; set; }

        /// <summary>
        /// Choices offered when the query returns nothing.
        /// </summary>
        public string NoResultsValues { get; set; }
    }
}
