/*
 * A named output that writes its content asynchronously into a caller-supplied stream and takes a
 * cancellation token.
 */
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace WelroMex.New_Business.Types.Artifact
{
    internal interface IFileArtifact
    {
        Task WriteTo(Stream stream, CancellationToken ct);
        string Name { get; }
    }
}
