/*
 * Mail properties an SMTP condition can test: sender address, recipient address, subject and body.
 * Each EnumMember value repeats its member name.
 */
using System.Runtime.Serialization;

namespace WelroMex.API.Administration.SMTP.Models
{
    public enum SmtpConditionProperty
    {
        [EnumMember(Value = "FromAddress")]
        FromAddress,
        [EnumMember(Value = "ToAddress")]
        ToAddress,
        [EnumMember(Value = "Subject")]
        Subject,
        [EnumMember(Value = "Body")]
        Body,
    }
}
