namespace PriraTor.WebApps.Administration.Pages.QuickLinks
{
    /// <summary>
    /// A page that sends the user on to its link.
    /// </summary>
    public interface IQuickLinkPage : IPage
    {
        IQuickLink Link { get; }
    }

    public interface IQuickLink
    {
    }

    /// <summary>
    /// A link to an address, which may hold placeholders filled from the user.
    /// </summary>
    public interface IUrlLink : IQuickLink
    {
        string Target { get; }
    }
}
