/*
 * A file of an indexing item with a name, type, string id and length, whose content Open returns
 * as a Stream.
 */
using System.IO;

namespace WelroMex.New_Core.Interfaces.Types
{
    public interface IIndexingItemFile
    {
        string Name { get; }
        string Type { get; }
        string Id { get; }
        long Length { get; }
        Stream Open();
    }
}
