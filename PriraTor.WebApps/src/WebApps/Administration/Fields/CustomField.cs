namespace PriraTor.WebApps.Administration.Fields
{
    /// <summary>
    /// A field whose control is chosen by FieldType. Its choices are SelectionValues, or else the
    /// semicolon separated FieldValue.
    /// </summary>
    public class CustomField : Field
    {
        public FieldTypes FieldType { get; set; }

        public string FieldValue { get; set; }

        public SelectionValue[] SelectionValues { get; set; }

        public string DefaultValue { get; set; }

        /// <summary>
        /// Replaces a value the item already has with the default.
        /// </summary>
        public bool OverwriteExistingWithDefault { get; set; }

        public string ValidationMessage { get; set; }

        public bool DisplayInline { get; set; }

        public int InlineColumns { get; set; }

        public bool ReadOnly { get; set; }

        public bool Hidden { get; set; }

        public bool AutoComplete { get; set; }
    }

    /// <summary>
    /// One choice of a field: the text shown and the value stored (the text when null).
    /// </summary>
    public class SelectionValue
    {
        public string Name { get; set; }

        public string Value { get; set; }
    }
}
