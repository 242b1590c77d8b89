/*
 * String constants naming the simple and record kinds of integration find value.
 */
namespace WelroMex.API.Administration.Shared.Fields.Models
{
    struct IntegrationFindValueType
    {
        public const string Simple = "simple";
        public const string Record = "record";
    }
}
