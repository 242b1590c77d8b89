/*
 * Form payment settings: instance and capability ids, an array of setting values and the charge to
 * apply.
 */
using WelroMex.API.Administration.Payments.Models;

namespace WelroMex.API.Administration.Pages.Forms.Models
{
    public class Payments
    {
        public string InstanceId { get; set; }
        public string CapabilityId { get; set; }

        public SettingValue[] Settings { get; set; }

        public Charge Charge { get; set; }
    }
}
