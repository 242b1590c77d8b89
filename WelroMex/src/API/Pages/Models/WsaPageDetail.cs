using System.Runtime.Serialization;
using PriraTor.WebApps.Administration.Infrastructure.Models.Pages;

namespace WelroMex.API.Pages.Models
{
    /// <summary>
    /// Detail of a web scanning page: whether the page the scans go to opens afterwards.
    /// </summary>
    [DataContract]
    public class WsaPageDetail : PageDetail
    {
        public WsaPageDetail(IAppPage page) : base(page)
        {
        }

        [DataMember]
        public bool OpenTarget { get; internal set; }
    }
}
