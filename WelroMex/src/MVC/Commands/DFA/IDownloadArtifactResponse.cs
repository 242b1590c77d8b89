/*
 * Exposes a downloadable artifact as a data stream with its filename.
 */
using System.IO;

namespace WelroMex.MVC.Commands.DFA
{
    public interface IDownloadArtifactResponse
    {
        Stream Data { get; }
        string Filename { get; }
    }
}
