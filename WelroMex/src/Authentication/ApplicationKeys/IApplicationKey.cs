/*
 * Read-only application key: owning user, name, id and an enabled flag.
 */
namespace WelroMex.Authentication.ApplicationKeys
{
    public interface IApplicationKey
    {
        string User { get; }
        string Name { get; }
        string Id { get; }
        bool Enabled { get; }
    }
}
