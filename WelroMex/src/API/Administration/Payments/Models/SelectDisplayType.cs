/*
 * Ways a select field can be shown: dropdown, checkboxes or radio buttons.
 */
namespace WelroMex.API.Administration.Payments.Models
{
    public enum SelectDisplayType
    {
        Dropdown,
        Checkbox,
        Radio
    }
}
