namespace PriraTor.WebApps.Administration.Pages.Forms.Output
{
    /// <summary>
    /// One part of a submission that an output delivers (its metadata, artefacts or files); each
    /// kind has its own configuration.
    /// </summary>
    public interface IOutputItem
    {
        string TypeId { get; }
    }
}
