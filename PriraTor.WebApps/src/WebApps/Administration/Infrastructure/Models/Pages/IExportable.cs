namespace PriraTor.WebApps.Administration.Infrastructure.Models.Pages
{
    /// <summary>
    /// Marks configuration items that can be put into an export bundle.
    /// </summary>
    public interface IExportable
    {
    }
}
