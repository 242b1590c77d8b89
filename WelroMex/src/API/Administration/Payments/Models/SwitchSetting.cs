/*
 * Describes an on/off setting tagged "switch", with its default state.
 */
namespace WelroMex.API.Administration.Payments.Models
{
    public class SwitchSetting : SettingType
    {
        public override string Type => "switch";
        public bool DefaultValue { get; set; }
    }
}
