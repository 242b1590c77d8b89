/*
 * Kinds of file information, serialized through EnumMember as the lowercase names name, created
 * and size.
 */
using System.Runtime.Serialization;

namespace WelroMex.API.Administration.Pages.Indexing.Models
{
    public enum FileInformationType
    {
        [EnumMember(Value = "name")]
        Name,
        [EnumMember(Value = "created")]
        Created,
        [EnumMember(Value = "size")]
        Size,
    }
}
