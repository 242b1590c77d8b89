namespace PriraTor.WebApps.Administration.Fields
{
    /// <summary>
    /// A field whose control is chosen by FieldType; FieldValue holds its choices.
    /// </summary>
    public class CustomField : Field
    {
        public FieldTypes FieldType { get; set; }

        public string FieldValue { get; set; }

        public string DefaultValue { get; set; }
    }
}
