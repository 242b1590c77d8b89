/*
 * Asynchronously writes a generated PDF into a stream supplied by the caller.
 */
using System.IO;
using System.Threading.Tasks;

namespace WelroMex.New_Business.Commands.Metadata
{
    public interface IGeneratePdfResponse
    {
        Task WriteTo(Stream stream);
    }
}
