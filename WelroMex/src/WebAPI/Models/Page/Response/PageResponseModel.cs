/*
 * Base response for a page, taking its id from the page's URL name and its type from the PageType
 * enum name. WsaPageResponseModel adds the scanner list and an OpenTarget flag, both set after
 * construction.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using WelroMex.Models.Queue;
using WelroMex.Models.Settings.AppPages;
using WelroMex.New_Core.Types;
using PriraTor.IntegrationServices.Client;

namespace WelroMex.WebAPI.Models.Page.Response
{
    [DataContract]
    public abstract class PageResponseModel
    {
        protected PageResponseModel(IAppPage page)
        {
            Id = page.UrlName;
            // Enum.GetName returns null for a value with no named PageType member, so Type can be
            // null.
            Type = Enum.GetName(typeof(PageType), page.PageType);
        }

        [DataMember]
        public string Id { get; internal set; }

        [DataMember]
        public string Type { get; internal set; }
    }

    [DataContract]
    public class WsaPageResponseModel : PageResponseModel
    {
        public WsaPageResponseModel(IAppPage page)
            : base(page)
        {
        }

        [DataMember]
        public IEnumerable<ScannerListItem> Scanners { get; internal set; }

        [DataMember]
        public bool OpenTarget { get; internal set; }
    }
}
