/*
 * Models the connector search settings controls as a map from a string key to a field, each field
 * listing its constraints as id/name pairs.
 */
using System.Collections.Generic;

namespace WelroMex.Models
{
    public class RenderConnectorSearchSettingsControlsModel
    {
        /// <summary>
        /// The internal setter means only this assembly can assign the map.
        /// </summary>
        public IDictionary<string, ConstraintMapModel> ConstraintsMap { get; internal set; }
    }

    public class ConstraintMapModel
    {
        public string FieldId { get; set; }
        public string FieldName { get; set; }
        public IEnumerable<ConstraintModel> Constraints { get; set; }
    }

    public class ConstraintModel
    {
        public string Id { get; set; }
        public string Name { get; set; }
    }
}
