/*
 * Text comparisons an SMTP rule condition can apply. Each EnumMember value equals its member name,
 * so the serialized names match the C# names.
 */
using System.Runtime.Serialization;

namespace WelroMex.API.Administration.SMTP.Models
{
    public enum SmtpConditionConstraint
    {
        [EnumMember(Value = "Contains")]
        Contains,
        [EnumMember(Value = "Matches")]
        Matches,
        [EnumMember(Value = "StartsWith")]
        StartsWith,
        [EnumMember(Value = "EndsWith")]
        EndsWith,
    }
}
