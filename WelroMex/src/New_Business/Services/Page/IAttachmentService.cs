/*
 * Opens a stream over the attachment that a file metadata item refers to, within a given DFA page.
 */
using WelroMex.Models;
using WelroMex.Models.Settings.AppPages;
using WelroMex.New_Business.Metadata.Values;
using WelroMex.New_Business.Types.Form.Bundle;
using WelroMex.New_Business.Types.Form.Bundle.Containers.Zip;
using System.IO;

namespace WelroMex.New_Business.Services.Page
{
    public interface IAttachmentService
    {
        Stream Read(FileMetadataItem attachmentField, IDFAPage page);
    }
}
