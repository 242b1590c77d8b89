/*
 * Thumbnail sizes that StringEnumConverter writes as short EnumMember strings. None is value zero
 * and therefore the default.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System.Runtime.Serialization;

namespace WelroMex.MVC.Pages.Indexing.Models
{
    [DataContract]
    [JsonConverter(typeof(StringEnumConverter))]
    public enum ThumbnailSize
    {
        [EnumMember(Value = "")]
        None,
        [EnumMember(Value = "s")]
        Small,
        [EnumMember(Value = "m")]
        Medium,
        [EnumMember(Value = "l")]
        Large
    }
}
