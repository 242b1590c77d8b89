/*
 * Identifies a submitted field result by its id.
 */
namespace WelroMex.New_Business.Forms.Fields
{
    public interface IFieldResult
    {
        string Id { get; }
    }
}
