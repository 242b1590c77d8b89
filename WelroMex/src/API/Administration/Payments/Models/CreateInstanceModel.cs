/*
 * Carries the name, description, provider and setting values submitted to create a payment
 * provider instance; any member may be null.
 */
namespace WelroMex.API.Administration.Payments.Models
{
    public class CreateInstanceModel
    {
        public string? Name { get; set; }
        public string? Description { get; set; }
        public string? ProviderId { get; set; }
        public SettingValue[]? Settings { get; set; }
    }
}
