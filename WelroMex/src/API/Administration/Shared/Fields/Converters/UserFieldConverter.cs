/*
 * Converts user fields between the API UserField model and the web-app UserInfoField. It copies
 * the id, name, disabled and hidden flags and the InfoType, which passes through unchanged in both
 * directions.
 */
using AutoMapper;
using WelroMex.API.Administration.Shared.Fields.Models;

namespace WelroMex.API.Administration.Shared.Fields.Converters
{
    public class UserFieldConverter : ITypeConverter<PriraTor.WebApps.Administration.Fields.UserInfoField, UserField>, ITypeConverter<UserField, PriraTor.WebApps.Administration.Fields.UserInfoField>
    {
        public UserField Convert(PriraTor.WebApps.Administration.Fields.UserInfoField field, UserField model, ResolutionContext context)
        {
            model = model ?? new UserField();

            model.Id = field.FieldName;
            model.Name = field.DisplayName;
            model.Disabled = field.Disabled;
            // InfoType is assigned directly rather than through the mapper, so no translation
            // happens between the two classes.
            model.InfoType = field.InfoType;
            model.Hidden = field.Hidden;

            return model;
        }

        public PriraTor.WebApps.Administration.Fields.UserInfoField Convert(UserField model, PriraTor.WebApps.Administration.Fields.UserInfoField field, ResolutionContext context)
        {
            // A null destination gets a new UserInfoField; a supplied one is updated in place.
            field = field ?? new PriraTor.WebApps.Administration.Fields.UserInfoField();

            field.DisplayName = model.Name;
            field.FieldName = model.Id;
            field.Disabled = model.Disabled;
            field.InfoType = model.InfoType;
            field.Hidden = model.Hidden;

            return field;
        }
    }
}
