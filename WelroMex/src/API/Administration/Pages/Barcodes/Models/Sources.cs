/*
 * Barcode source options, with the EnumMember names none, emailAddress and userName for
 * serializers that honour them.
 */
using System.Runtime.Serialization;

namespace WelroMex.API.Administration.Pages.Barcodes.Models
{
    public enum Sources
    {
        [EnumMember(Value = "none")]
        None,
        [EnumMember(Value = "emailAddress")]
        EmailAddress,
        [EnumMember(Value = "userName")]
        UserName,
    }
}
