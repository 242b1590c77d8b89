/*
 * Internal choice between the kfi and piped formats for record values. It carries no JsonConverter
 * attribute.
 */
using Newtonsoft.Json.Converters;
using System.Runtime.Serialization;

namespace WelroMex.API.Administration.Shared.Fields.Models
{
    enum RecordValueFormat
    {
        [EnumMember(Value = "kfi")]
        Kfi,

        [EnumMember(Value = "piped")]
        Piped
    }
}
