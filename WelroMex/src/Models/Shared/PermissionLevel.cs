/*
 * Permission levels None, User and Manager, serialised to JSON as their names through
 * StringEnumConverter.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;


namespace WelroMex.Models.Shared
{
    [JsonConverter(typeof(StringEnumConverter))]
    public enum PermissionLevel
    {
        None,
        User,
        Manager
    }
}
