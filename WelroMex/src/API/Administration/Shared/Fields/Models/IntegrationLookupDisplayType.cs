/*
 * The single display option for integration lookups. It has no JsonConverter attribute of its own.
 */
using Newtonsoft.Json.Converters;
using System.Runtime.Serialization;

namespace WelroMex.API.Administration.Shared.Fields.Models
{
    public enum IntegrationLookupDisplayType
    {
        [EnumMember(Value = "dropdown")]
        DropDown
    }
}
