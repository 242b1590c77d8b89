/*
 * Stores a quick link page: the constructor fixes its page type, and Link holds its single link.
 */
using System.Xml.Serialization;
using PriraTor.WebApps.Administration.Infrastructure.Pages;
using PriraTor.WebApps.Administration.Pages.QuickLinks;

namespace PriraTor.WebApps.Administration.Infrastructure.Models.Pages.QuickLinks
{
    /// <summary>
    /// Quick link page as stored in the settings.
    /// </summary>
    public class QLAPage : AppPage
    {
        public QLAPage()
        {
            PageType = PageType.QLAPage;
        }

        public QuickLink Link { get; set; }
    }

    /// <summary>
    /// XmlInclude lets XmlSerializer write and read a UrlQuickLink through the abstract Link
    /// property, marking it with xsi:type.
    /// </summary>
    [XmlInclude(typeof(UrlQuickLink))]
    public abstract class QuickLink : IQuickLink
    {
    }

    public class UrlQuickLink : QuickLink, IUrlLink
    {
        public string Target { get; set; }
    }
}
