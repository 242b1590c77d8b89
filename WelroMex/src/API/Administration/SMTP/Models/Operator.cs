/*
 * Logical operator that joins SMTP rule conditions, serialized as OR or AND.
 */
using System.Runtime.Serialization;

namespace WelroMex.API.Administration.SMTP.Models
{
    public enum Operator
    {
        [EnumMember(Value = "OR")]
        Or,
        [EnumMember(Value = "AND")]
        And
    }
}
