/*
 * Converts grid fields between the API model and the web-app GridField. The web-app's -1 row limit
 * becomes a null on the model side and is turned back into -1 on the way out. The columns go
 * through the shared mapper, so each column uses whatever mapping its own field type has.
 */
using AutoMapper;
using WelroMex.API.Administration.Shared.Fields.Models;

namespace WelroMex.API.Administration.Shared.Fields.Converters
{
    public class GridFieldConverter : ITypeConverter<GridField, PriraTor.WebApps.Administration.Fields.GridField>, ITypeConverter<PriraTor.WebApps.Administration.Fields.GridField, GridField>
    {
        public GridField Convert(PriraTor.WebApps.Administration.Fields.GridField field, GridField model, ResolutionContext context)
        {
            model = model ?? new GridField();

            model.Id = field.FieldName;
            model.Name = field.DisplayName;
            model.Disabled = field.Disabled;
            // Any negative limit reads as no limit: MinRows -1 gives null, while 0 stays 0.
            model.Minimum = field.MinRows >= 0 ? field.MinRows : (int?)null;
            model.Maximum = field.MaxRows >= 0 ? field.MaxRows : (int?)null;
            model.Columns = context.Mapper.Map<Field[]>(field.Columns);
            model.ReadOnly = field.Readonly;

            return model;
        }

        public PriraTor.WebApps.Administration.Fields.GridField Convert(GridField model, PriraTor.WebApps.Administration.Fields.GridField field, ResolutionContext context)
        {
            field = field ?? new PriraTor.WebApps.Administration.Fields.GridField();

            field.FieldName = model.Id;
            field.Disabled = model.Disabled;
            field.DisplayName = model.Name;
            // A null limit is stored as -1, so a missing limit survives the round trip unchanged.
            field.MinRows = model.Minimum ?? -1;
            field.MaxRows = model.Maximum ?? -1;
            field.Columns = context.Mapper.Map<System.Collections.Generic.List<PriraTor.WebApps.Administration.Fields.Field>>(model.Columns);
            field.Readonly = model.ReadOnly;

            return field;
        }
    }
}
