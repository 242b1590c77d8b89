using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace WelroMex.New_Business.Types.Artifact
{
    /// <summary>
    /// Represents a named <see cref="IFileArtifact"/> backed by a stream provider.
    /// </summary>
    internal class StreamFileArtifact : IFileArtifact
    {
        private readonly Func<Stream, Task> _func;

        public StreamFileArtifact(string name, Func<Stream, Task> func)
        {
            // Id is never assigned, so it is always null.
            Name = name;
            _func = func;
        }
        
        /// <summary>
        /// The cancellation token is not passed to the provider function.
        /// </summary>
        public Task WriteTo(Stream stream, CancellationToken ct)
        {
            return _func(stream);
        }

        /// <inheritdoc />
        public string Name { get; }

        /// <inheritdoc />
        public string Id { get; }
    }
}
