/*
 * Connector lookup field kinds; DropDown is the only value, so it is also the default.
 */
namespace WelroMex.Models.Settings.Fields
{
    public enum ConnectorLookupFieldType
    {
        DropDown
    }
}
