/*
 * Declares a two-way conversion between one platform field type and one API field model. Each side
 * is constrained to the Field base class from its own namespace.
 */
using WelroMex.API.Administration.Shared.Fields.Models;
using PriraTor.WebApps.Administration.Fields;

namespace WelroMex.API.Administration.Shared.Fields.Converters
{
    /// <summary>
    /// Both constraints spell out the namespace because both usings bring in a type named Field.
    /// </summary>
    public interface IFieldConverter<TField, TModel> where TField : global::PriraTor.WebApps.Administration.Fields.Field
                                                     where TModel : WelroMex.API.Administration.Shared.Fields.Models.Field
    {
        TField FromModel(TModel model);
        TModel ToModel(TField field);
    }
}
