/*
 * A field offered for search, with an identifier and a display name.
 */
namespace WelroMex.New_Core.Interfaces.Types
{
    public interface ISearchableField
    {
        string Identifier { get; }
        string DisplayName { get; }
    }
}
