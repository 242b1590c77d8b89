using PriraTor.WebApps.Administration.Fields;

namespace WelroMex.Shared.Fields
{
    /// <summary>
    /// The result of one field of the kind <typeparamref name="TField"/>.
    /// </summary>
    public interface IFieldResult<TField> : IFieldResult where TField : Field
    {
    }
}
