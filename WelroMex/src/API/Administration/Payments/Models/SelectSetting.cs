/*
 * Describes a select setting: its fixed "select" tag, the dictionary of options offered, and how
 * they are displayed.
 */
using System.Collections.Generic;
using PriraTor.WebApps.Payments;

namespace WelroMex.API.Administration.Payments.Models
{
    public class SelectSetting : SettingType
    {
        public override string Type => "select";
        public IDictionary<string, string> Options { get; set; }
        public SelectDisplayType Display { get; set; }
    }
}
