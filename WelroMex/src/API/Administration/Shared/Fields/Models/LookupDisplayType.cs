/*
 * Display controls for lookup fields. These are the first five members of CustomDisplayType,
 * without TextArea and Date, and StringEnumConverter writes them as their EnumMember strings.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System.Runtime.Serialization;

namespace WelroMex.API.Administration.Shared.Fields.Models
{
    [JsonConverter(typeof(StringEnumConverter))]
    public enum LookupDisplayType
    {
        [EnumMember(Value = "text")]
        TextBox,

        [EnumMember(Value = "dropdown")]
        DropDown,

        [EnumMember(Value = "radio")]
        RadioButtons,

        [EnumMember(Value = "check")]
        CheckBoxes,

        [EnumMember(Value = "multi")]
        MultiSelect,
    }
}
