/*
 * The one page type an SMTP rule model can name, serialized as ria.
 */
using System.Runtime.Serialization;

namespace WelroMex.API.Administration.SMTP.Models
{
    public enum SMTPRulePageType
    {
        [EnumMember(Value = "ria")]
        RIA
    }
}
