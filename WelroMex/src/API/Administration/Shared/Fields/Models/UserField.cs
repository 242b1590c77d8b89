// ReSharper disable StringLiteralTypo

namespace WelroMex.API.Administration.Shared.Fields.Models
{
    public class UserField : Field
    {
        /// <summary>
        /// Returns TypeId, so every UserField reports the type "user".
        /// </summary>
        public override string Type => TypeId;
        
        public bool Hidden { get; set; }
        
        /// <summary>
        /// Defaults to "username" on each new instance.
        /// </summary>
        public string InfoType { get; set; } = "username";

        public const string TypeId = "user";
    }
}
