/*
 * Visitor contract for mapping image fields between the administration field type and the API
 * model. One Visit overload maps each direction, and each returns a Task so the mapping can run
 * asynchronously.
 */
using System.Threading.Tasks;
using WelroMex.API.Administration.Shared.Fields.Models;
using Field = PriraTor.WebApps.Administration.Fields.Field;
using ImageField = PriraTor.WebApps.Administration.Fields.ImageField;

namespace WelroMex.API.Administration.Shared.Fields
{
    internal interface IFieldMapVisitor<TModel, TField> where TModel : Models.Field where TField : Field
    {
        Task Visit(ImageField from, Models.ImageField to);
        Task Visit(Models.ImageField from, ImageField to);
    }
}
