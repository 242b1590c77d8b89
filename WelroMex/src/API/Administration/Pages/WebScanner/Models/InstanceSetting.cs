/*
 * Key/value pair holding one named setting of a scanner instance.
 */
namespace WelroMex.API.Administration.Pages.WebScanner.Models
{
    public class InstanceSetting
    {
        public string Key { get; set; }

        public string Value { get; set; }
    }
}
