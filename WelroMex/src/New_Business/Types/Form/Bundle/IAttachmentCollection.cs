using System.Collections.Generic;


namespace WelroMex.New_Business.Types.Form.Bundle
{
    /// <summary>
    /// Default contract for collections of <see cref="IAttachment"/>
    /// </summary>
    public interface IAttachmentCollection : IReadOnlyCollection<IAttachment>
    {
        /// <summary>
        /// Create an attachment  that must subsequently be added to the collection
        /// </summary>
        /// <param name="info">Metadata used to create the attachment</param>
        /// <returns>A new instance of <see cref="IAttachment"/></returns>
        IAttachment Create(IAttachmentInfo info);

        /// <summary>
        /// Removes the specified attachment from the collection
        /// </summary>
        /// <param name="attachment">The attachment to remove</param>
        /// <returns><c>True</c> if the attachment was removed successfully, otheriwse <c>false</c></returns>
        bool Remove(IAttachment attachment);
    }
}
