/*
 * Abstract serializable base for page details, filled from an IAppPage through the protected
 * constructor that subclasses call.
 */
using System;
using System.Runtime.Serialization;
using PriraTor.WebApps.Administration.Infrastructure.Models.Pages;
using PriraTor.WebApps.Administration.Infrastructure.Pages;

namespace WelroMex.API.Pages.Models
{
    [DataContract]
    public abstract class PageDetail
    {
        protected PageDetail(IAppPage page)
        {
            Id = page.UrlName;
            // Type holds the PageType member name, or null if the value matches no defined member.
            Type = Enum.GetName(typeof(PageType), page.PageType);
        }

        [DataMember]
        public string Id { get; internal set; }

        [DataMember]
        public string Type { get; internal set; }
    }
}
