/*
 * Supplies in-memory temporary file handles, each backed by its own new memory stream.
 */
using PriraTor.WebApps.Files;

namespace WelroMex.Bundle.Temporary
{
    internal class MemoryFileStrategy : ITemporaryFileStrategy
    {
        public ITemporaryFileHandle CreateHandle()
        {
            return new MemoryFileHandle();
        }
    }
}
