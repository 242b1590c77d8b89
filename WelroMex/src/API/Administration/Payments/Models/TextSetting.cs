/*
 * Describes a free-text setting tagged "text", with an optional default value.
 */
namespace WelroMex.API.Administration.Payments.Models
{
    public class TextSetting : SettingType
    {
        public override string Type => "text";
        public string? DefaultValue { get; set; }
    }
}
