/*
 * Identifies a module by id, with short and full names and a description.
 */
namespace WelroMex.New_Core.Interfaces.Types
{
    public interface IModule
    {
        string ShortName { get; }
        string FullName { get; }
        string Description { get; }
        string Id { get; }
    }
}
