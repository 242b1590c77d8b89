/*
 * Wraps an Aspose.Pdf Document and writes it out on demand: WriteTo saves it into a memory buffer
 * and then copies that buffer asynchronously to the caller's stream.
 */
using Aspose.Pdf;
using MediatR;
using System.IO;
using System.Threading.Tasks;

namespace WelroMex.New_Business.Commands.Metadata
{
    public class GeneratePdfResponse : IGeneratePdfResponse
    {
        private readonly Document _pdf;

        internal GeneratePdfResponse(Document pdf)
        {
            _pdf = pdf;
        }

        /// <inheritdoc />
        public async Task WriteTo(Stream stream)
        {
            using (var ms = new MemoryStream())
            {
                _pdf.Save(ms);

                // Save leaves the buffer's position at its end, so without this rewind CopyToAsync
                // would copy nothing.
                ms.Seek(0, SeekOrigin.Begin);

                await ms.CopyToAsync(stream);
            }
        }
    }
}
