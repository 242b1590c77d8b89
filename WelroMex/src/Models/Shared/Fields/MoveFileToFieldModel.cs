/*
 * Converts a move-file field between its stored MoveFileToField form and a model holding a
 * sequence of location models. Each location converts through its own MoveFileLocationModel
 * constructor and ToDataObject. The form path reads the destinations as one JSON array under
 * "MoveFileToField.Destinations".
 */
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Web;
using WelroMex.Models.Settings.Fields;
using WelroMex.Models.Shared.Fields;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace WelroMex.Models.Shared.Fields
{
    public class MoveFileToFieldModel : FieldModel<MoveFileToField>
    {
        /// <summary>
        /// Locations stays null here, so callers must set it before ToDataObject, because Select on
        /// null throws.
        /// </summary>
        public MoveFileToFieldModel()
        {
            
        }

        public MoveFileToFieldModel(MoveFileToField existingField)
        {
            FieldName = existingField.DisplayName;
            FieldId = existingField.FieldName;
            // Select is deferred, so this wraps existingField.Locations and builds new location
            // models on each enumeration until ToDataObject copies them with ToList.
            Locations = existingField.Locations.Select(l => new MoveFileLocationModel(l));
        }

        public IEnumerable<MoveFileLocationModel> Locations { get; set; }

        public override Field ToDataObject()
        {
            return new MoveFileToField
            {
                DisplayName = FieldName,
                FieldName = FieldId,
                Locations = Locations.Select(l => l.ToDataObject()).ToList()
            };
        }

        /// <summary>
        /// Destinations are deserialized with default settings and no extra converters.
        /// </summary>
        public static MoveFileToFieldModel FromForm(NameValueCollection form)
        {
            return new MoveFileToFieldModel
            {
                FieldId = form["MoveFileToField.FieldId"],
                FieldName = form["MoveFileToField.FieldName"],
                Locations = JsonConvert.DeserializeObject<MoveFileLocationModel[]>(form["MoveFileToField.Destinations"])
            };
        }
    }
}
