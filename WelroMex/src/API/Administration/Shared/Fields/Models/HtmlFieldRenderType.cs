/*
 * Chooses HTML or plain-text rendering. There is no JsonConverter attribute, so the EnumMember
 * strings apply only where a string enum converter is set up.
 */
using Newtonsoft.Json.Serialization;
using System.Runtime.Serialization;

namespace WelroMex.API.Administration.Shared.Fields.Models
{
    public enum HtmlFieldRenderType
    {
        [EnumMember(Value = "html")]
        Html,
        [EnumMember(Value = "text")]
        Text
    }
}
