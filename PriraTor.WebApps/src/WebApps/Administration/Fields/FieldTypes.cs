namespace PriraTor.WebApps.Administration.Fields
{
    /// <summary>
    /// Control kinds of a custom field, and the kinds an item metadata field takes for the other
    /// fields (grids, integration fields). Stored by name in settings.xml.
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
        Payment,
        TimePicker,
        Rating,
        Alert,
        Number,
        GridView,
        Connector,
        DynamicConnector,
        MoveFileTo,
        Signature
    }
}
