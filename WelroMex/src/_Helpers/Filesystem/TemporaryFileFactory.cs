/*
 * Creates temporary files through an injected delegate and exposes them as ITemporaryFile; a
 * TemporaryFile deletes its file when disposed.
 */
using System;

namespace WelroMex._Helpers.Filesystem
{
    internal class TemporaryFileFactory : ITemporaryFileFactory
    {
        private readonly Func<TemporaryFile> _factory;

        public TemporaryFileFactory(Func<TemporaryFile> factory)
        {
            _factory = factory;
        }

        public ITemporaryFile Create()
        {
            // Returns whatever the delegate yields; this class adds no caching or cleanup.
            return _factory.Invoke();
        }
    }
}
