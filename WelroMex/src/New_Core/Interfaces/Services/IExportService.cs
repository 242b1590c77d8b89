/*
 * Writes an ExportBundle to a stream, reads one back from a stream, and exposes the file extension
 * used for exports.
 */
using System.IO;
using WelroMex.New_Core.Types.Configuration;

namespace WelroMex.New_Core.Interfaces.Services
{
    public interface IExportService
    {
        void ExportToStream(Stream writeTo, ExportBundle bundle);
        ExportBundle ImportFromStream(Stream readFrom);

        string ExportExtension { get; }
    }
}
