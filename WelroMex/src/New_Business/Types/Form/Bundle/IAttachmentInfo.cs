namespace WelroMex.New_Business.Types.Form.Bundle
{
    /// <summary>
    /// Metadata contract for attachments
    /// </summary>
    public interface IAttachmentInfo
    {
        /// <summary>
        /// Name of the attachment (including the file extension)
        /// </summary>
        string Name { get; }

        /// <summary>
        /// Unique identifier for the attachment
        /// </summary>
        string Id { get; }
    }
}
