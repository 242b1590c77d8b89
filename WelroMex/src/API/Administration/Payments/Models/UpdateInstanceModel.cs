/*
 * Carries the new name, description and setting values for an existing payment provider instance.
 */
namespace WelroMex.API.Administration.Payments.Models
{
    public class UpdateInstanceModel
    {
        public string? Name { get; set; }
        public string? Description { get; set; }

        public SettingValue[]? Settings { get; set; }
    }
}
