/*
 * Lists the display controls a custom field model can use. StringEnumConverter writes each member
 * to JSON as its EnumMember value, so DropDown becomes "dropdown" rather than a number.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System.Runtime.Serialization;

namespace WelroMex.API.Administration.Shared.Fields.Models
{
    [JsonConverter(typeof(StringEnumConverter))]
    public enum CustomDisplayType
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

        [EnumMember(Value = "textArea")]
        TextArea,
        [EnumMember(Value = "date")]
        Date
    }
}
