using System.IO;
using System.Threading.Tasks;

namespace WelroMex.New_Business.Types.Form.Bundle
{
    /// <summary>
    /// Generic contract for types that specify the capabilities of attachments
    /// </summary>
    public interface IAttachment
    {
        /// <summary>
        /// Information about the attachment
        /// </summary>
        IAttachmentInfo Info { get; }

        /// <summary>
        /// Writes the attachment ot the supplied stream
        /// </summary>
        /// <param name="stream">The stream to write to</param>
        Task WriteTo(Stream stream);

        /// <summary>
        /// Reads the attachment contents from the supplied stream
        /// </summary>
        /// <param name="stream">The stream to read data from</param>
        Task ReadFrom(Stream stream);
    }
}
