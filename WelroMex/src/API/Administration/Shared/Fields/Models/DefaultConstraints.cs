/*
 * Switchable set of default search constraints; Constraints starts as an empty array, so it is not
 * null unless assigned.
 */
using Newtonsoft.Json;

namespace WelroMex.API.Administration.Shared.Fields.Models
{
    public class DefaultConstraints
    {
        public bool Enabled { get; set; }

        public string Type { get; set; }

        public DefaultConstraint[] Constraints { get; set; } = new DefaultConstraint[0];
    }
}
