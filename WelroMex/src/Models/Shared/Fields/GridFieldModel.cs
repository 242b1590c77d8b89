/*
 * Converts a grid field between its stored GridField form and an editable model holding nested
 * column models. It can also build that model from a JSON token or from a posted form. The
 * GridField constructor maps each column through that column's GetModel. ToDataObject reverses
 * this by calling ToDataObject on every column, so a round trip depends on each column model
 * mapping back to a Field. Form input uses flat keys prefixed with "GridField." and takes all
 * columns as one serialized JSON array.
 */
using System;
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
    public class GridFieldModel : FieldModel<GridField>
    {
        /// <summary>
        /// Elements are typed only as the FieldModel base, so each array item is read and written
        /// through FieldModelConverter.
        /// </summary>
        [JsonProperty(ItemConverterType = typeof(FieldModelConverter))]
        public FieldModel[] Columns { get; set; }

        internal static GridFieldModel Empty => new GridFieldModel();

        public GridFieldModel()
        {
            // An empty array rather than null keeps Columns.Select in ToDataObject from throwing
            // when no columns were ever set.
            Columns = new FieldModel[0];
        }

        public GridFieldModel(GridField field) : base(field)
        {
            FieldId = field.FieldName;
            FieldName = field.DisplayName;
            Columns = field.Columns.Select(f => f.GetModel()).ToArray();
            ReadOnly = field.Readonly;
            MaxRows = field.MaxRows;
            MinRows = field.MinRows;
            RemoveEmptyRows = field.RemoveEmptyRows;
        }

        /// <summary>
        /// Range takes effect only when data-annotation validation runs; neither the setters nor
        /// FromForm apply it.
        /// </summary>
        [System.ComponentModel.DataAnnotations.Range(0, int.MaxValue)]
        public int MinRows { get; set; }

        [System.ComponentModel.DataAnnotations.Range(0, int.MaxValue)]
        public int MaxRows { get; set; }

        public bool ReadOnly { get; set; }

        public bool RemoveEmptyRows { get; set; }

        /// <summary>
        /// Builds a fresh serializer with FieldModelConverter registered, so nested column models
        /// pass through that converter as well.
        /// </summary>
        public static GridFieldModel FromJson(JToken token)
        {
            return
                token.ToObject<GridFieldModel>(
                    JsonSerializer.CreateDefault(new JsonSerializerSettings
                    {
                        Converters = new List<JsonConverter> { new FieldModelConverter()}
                    }));
        }

        public static GridFieldModel FromForm(NameValueCollection form)
        {
            // A missing or unparsable key leaves the default, so MaxRows "abc" becomes 0 and
            // ReadOnly "yes" becomes false.
            int.TryParse(form["GridField.MaxRows"], out int maxRows);
            int.TryParse(form["GridField.MinRows"], out int minRows);
            bool.TryParse(form["GridField.ReadOnly"], out bool readOnly);
            bool.TryParse(form["GridField.RemoveEmptyRows"], out bool removeEmptyRows);

            // StringEnumConverter lets enum values inside the columnsSerialised JSON be written as
            // names as well as numbers.
            return new GridFieldModel
            {
                FieldId = form["GridField.FieldId"],
                FieldName = form["GridField.FieldName"],
                ReadOnly = readOnly,
                Columns =
                    JsonConvert.DeserializeObject<FieldModel[]>(form["columnsSerialised"],
                        new JsonSerializerSettings
                        {
                            Converters = { new Newtonsoft.Json.Converters.StringEnumConverter(), new FieldModelConverter() }
                        }),
                MaxRows = maxRows,
                MinRows = minRows,
                RemoveEmptyRows = removeEmptyRows
            };
        }

        /// <summary>
        /// Stored grid fields carry no validation settings: mandatory is false and both regex
        /// values are null, whatever the model holds; ShowInSummary comes from the base model.
        /// </summary>
        public override Field ToDataObject()
        {
            return new GridField
            {
                Columns = Columns.Select(col => col.ToDataObject()).ToList(),
                DisplayName = FieldName,
                FieldName = FieldId,
                ValidationMandatory = false,
                ValidationRegex = null,
                ValidationRegexMessage = null,
                MaxRows = MaxRows,
                MinRows = MinRows,
                Readonly = ReadOnly,
                RemoveEmptyRows = RemoveEmptyRows,
                ShowInSummary = ShowInSummary
            };
        }
    }
}
