namespace PriraTor.WebApps.Administration.Fields
{
    /// <summary>
    /// Control kinds of a custom field.
    /// </summary>
    public enum FieldTypes
    {
        TextBox,
        DropDown,
        Radio,
        Checkbox,
        MultiSelect,
        TextArea,
        Date,
        ReadOnly,
        Array,
        Upload,
        Payment
    }
}
