/*
 * Base for setting kinds; each subclass fixes Type to a string tag naming its kind.
 */
namespace WelroMex.API.Administration.Payments.Models
{
    public abstract class SettingType
    {
        public abstract string Type { get; }
    }
}
