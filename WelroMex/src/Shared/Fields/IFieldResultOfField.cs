using PriraTor.WebApps.Administration.Fields;

namespace WelroMex.Shared.Fields
{
    /// <summary>
    /// Field result of one kind of field.
    /// </summary>
    public interface IFieldResult<TField> : IFieldResult where TField : Field
    {
    }
}
