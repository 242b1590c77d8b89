/*
 * Selects a file attribute (name, creation time or size), which StringEnumConverter writes to JSON
 * as "name", "created" or "size".
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Serialization;
using System.Runtime.Serialization;

namespace WelroMex.MVC.Pages.Indexing.Models
{
    [JsonConverter(typeof(StringEnumConverter))]
    public enum FileInformationType
    {
        [EnumMember(Value = "name")] Name,
        [EnumMember(Value = "created")] Created,
        [EnumMember(Value = "size")] Size
    }
}
