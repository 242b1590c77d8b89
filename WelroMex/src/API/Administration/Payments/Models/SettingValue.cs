/*
 * Carries the values entered for one setting, matched to it by Id, as a string array.
 */
namespace WelroMex.API.Administration.Payments.Models
{
    public class SettingValue
    {
        public string Id { get; set; }

        public string[] Value { get; set; }
    }
}
