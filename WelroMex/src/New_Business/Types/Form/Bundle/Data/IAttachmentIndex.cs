/*
 * Exposes attachment infos as a read-only collection, while its Add and Delete methods change the
 * contents.
 */
using WelroMex.New_Business.Types.Form.Bundle.Containers.Zip;
using System.Collections.Generic;


namespace WelroMex.New_Business.Types.Form.Bundle.Data
{
    public interface IAttachmentIndex
    {
        IReadOnlyCollection<IAttachmentInfo> Attachments { get; }

        void Add(IAttachmentInfo info);
        void Delete(IAttachmentInfo info);
    }
}
