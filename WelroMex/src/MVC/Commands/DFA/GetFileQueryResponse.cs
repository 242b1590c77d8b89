/*
 * Wraps a located upload file, opening it for reading on demand and exposing its name without a
 * fixed leading part.
 */
using System.IO;

namespace WelroMex.MVC.Commands.DFA
{
    public class GetFileQueryResponse
    {
        private readonly FileInfo _file;

        public GetFileQueryResponse(FileInfo file)
        {
            _file = file;
        }

        public Stream GetStream()
        {
            return _file.OpenRead();
        }

        /// <summary>
        /// Drops the first 37 characters; Substring throws ArgumentOutOfRangeException for shorter
        /// names.
        /// </summary>
        public string Name => _file.Name.Substring(37);
    }
}
