/*
 * Returns a page description for a page id. The single queued step turns the inherited Page into a
 * response model, or answers 501 Not Implemented when no model exists for its page type.
 */
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using WelroMex.New_Core.Types;
using WelroMex.New_Core.Types.Internal;
using WelroMex.WebAPI.Models.Page.Response;
using WelroMex.Interfaces.Services;

namespace WelroMex.WebAPI.Actions.Page
{
    // ReSharper disable once InconsistentNaming
    public class GetPageAction : PageAction
    {
        public GetPageAction(
            string pageId, IPageService pageService, IAuthenticationService authenticationService, 
            
            WelroMex.New_Core.Interfaces.Services.IScannerService scannerService) :
            base(pageId, pageService, authenticationService)
        {
            AddAction(Marshal);
        }

        private async Task<HttpResponseMessage> Marshal(CancellationToken ct)
        {
            var result = GetPageModel(Page);

            return result == null ? 
                new HttpResponseMessage(HttpStatusCode.NotImplemented) : 
                Ok(result);
        }

        private static PageResponseModel GetPageModel(WelroMex.Models.Settings.AppPages.IAppPage page)
        {
            // Only WSA pages produce a model. Any other page type, or a WSA type whose object is
            // not a WSAPage, gives null and so leads to the 501 response.
            switch (page.PageType)
            {
                case PageType.WSA:
                    var wsaPage = page as WelroMex.Models.Settings.AppPages.WSAPage;
                    if (wsaPage == null)
                    {
                        return
                            null;
                    }
                    return
                        new WsaPageResponseModel(page)
                        {
                            Scanners = wsaPage.GetScanners().Select(scanner => new ScannerListItem { Id = scanner.Id, Name = scanner.Name }),
                            OpenTarget = wsaPage.OpenTarget
                        };
            }

            return null;
        }

        public delegate GetPageAction Factory(string pageId);
    }
}
