/*
 * Marks a setting as secret through the fixed type tag "secret".
 */
namespace WelroMex.API.Administration.Payments.Models
{
    public class SecretSetting : SettingType
    {
        public override string Type => "secret";
    }
}
