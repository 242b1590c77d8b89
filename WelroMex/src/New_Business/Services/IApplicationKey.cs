/*
 * Read-only details of an application key: user, name, id and enabled flag.
 */
namespace WelroMex.New_Business.Services
{
    public interface IApplicationKey
    {
        string User { get; }
        string Name { get; }
        string Id { get; }
        bool Enabled { get; }
    }
}
