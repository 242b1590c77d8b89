/*
 * A table-like field whose Columns are themselves fields; ToItemMetaDataField converts the grid
 * and then each column in turn, nesting the column results inside the grid's metadata.
 */
using System.Collections.Generic;
using System.Web;

namespace WelroMex.Models.Settings.Fields
{
    public class GridField : Field
    {
        public GridField()
        {
            // Both row limits start at 0; Columns is not created here and stays null until
            // assigned.
            MaxRows = 0;
            MinRows = 0;
        }

        public List<Field> Columns { get; set; }

        public int MinRows { get; set; }

        public int MaxRows { get; set; }

        public bool Readonly { get; set; }

        public bool RemoveEmptyRows { get; set; }

        public override Shared.ItemMetaDataField ToItemMetaDataField()
        {
            var imdf = new Shared.ItemMetaDataField();
            imdf.DisplayName = DisplayName;
            // The grid is editable exactly when Readonly is false.
            imdf.CanEdit = !Readonly;
            imdf.FieldName = FieldName;
            imdf.FieldType = WelroMex.Helpers.FieldTypes.GridView;
            imdf.DisplayOrder = DisplayOrder;
            imdf.ShowInSummary = ShowInSummary;
            imdf.ValidationMandatory = ValidationMandatory;
            imdf.ValidationRegex = ValidationRegex;
            imdf.ValidationRegexMessage = ValidationRegexMessage;
            imdf.MaxRows = MaxRows;
            imdf.MinRows = MinRows;
            imdf.RemoveEmptyRows = RemoveEmptyRows;
            List<Shared.ItemMetaDataField> cols = new List<Shared.ItemMetaDataField>();
            // Columns must be non-null here or the loop throws NullReferenceException; columns
            // keep their list order, and a column whose conversion returns null, such as a
            // PageSeperator, adds a null entry.
            foreach (var item in this.Columns)
            {
                cols.Add(item.ToItemMetaDataField());
            }

            imdf.Columns = cols;
            return imdf;
        }
    }
}
