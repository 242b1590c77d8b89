/*
 * Asynchronously writes generated DFA XML into a stream the caller provides, with the same shape
 * as the PDF response.
 */
using System.IO;
using System.Threading.Tasks;
using System.Xml;
using PriraTor.WebApps.Core.Metadata;
using IMetadataCollection = PriraTor.WebApps.Core.Metadata.IMetadataCollection;

namespace WelroMex.New_Business.Commands.Metadata.Xml
{
    public interface IGenerateDfaXmlResponse
    {
        Task WriteTo(Stream stream);
    }
}
