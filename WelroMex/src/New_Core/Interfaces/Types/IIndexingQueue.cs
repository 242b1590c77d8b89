/*
 * An indexing queue identified by id and name.
 */
namespace WelroMex.New_Core.Interfaces.Types
{
    public interface IIndexingQueue
    {
        string Id { get; }
        string Name { get; }
    }
}
