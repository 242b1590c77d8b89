/*
 * Thumbnail size options. Serializers that honour EnumMember write them as none, s, m and l.
 */
using System.Runtime.Serialization;

namespace WelroMex.API.Administration.Pages.Indexing.Models
{
    public enum DetailThumbnailSize
    {
        [EnumMember(Value = "none")]
        None,
        [EnumMember(Value = "s")]
        Small,
        [EnumMember(Value = "m")]
        Medium,
        [EnumMember(Value = "l")]
        Large,
    }
}
