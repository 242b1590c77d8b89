namespace PriraTor.WebApps.Forms.Generators.PDF
{
    /// <summary>
    /// The PDF of a submitted form: its fields and values, optionally followed by the attachments and
    /// by the values no field shows.
    /// </summary>
    public interface IPdfGenerator : IGenerator
    {
        bool AttachmentAppendix { get; }

        bool IncludeUnmatchedMetadata { get; }
    }
}
