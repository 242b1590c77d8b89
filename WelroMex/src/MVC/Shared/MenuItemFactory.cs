/*
 * Builds the menu entry for an administration page. It copies the page's name, description, id and
 * hidden flag, then picks the page kind and an action URL by matching the page against a series of
 * page interfaces. The injected UrlHelper builds the URL from an action name, a controller name
 * and a route value carrying the page id. The first matching case wins, so a page implementing
 * more than one interface gets the earlier kind.
 */
using PriraTor.WebApps.Administration.Pages.Barcode;
using PriraTor.WebApps.Administration.Pages.Forms;
using PriraTor.WebApps.Administration.Pages.Indexing;
using PriraTor.WebApps.Administration.Pages.Monitoring;
using PriraTor.WebApps.Administration.Pages.QuickLinks;
using PriraTor.WebApps.Administration.Pages.Upload;
using WelroMex.Controllers;
using WelroMex.MVC.Controllers;
using WelroMex.MVC.Partial.Models;

namespace WelroMex.MVC.Shared
{
    public class MenuItemFactory
    {
        private readonly System.Web.Mvc.UrlHelper _url;

        public MenuItemFactory(System.Web.Mvc.UrlHelper url)
        {
            _url = url;
        }

        #region Build

        public MenuItemModel Build(PriraTor.WebApps.Administration.Pages.IPage page)
        {
            // MenuItemHidden only copies the page's hidden flag; the factory itself filters
            // nothing out.
            var model = new MenuItemModel
            {
                Name = page.Name,
                Description = page.Description,
                Id = page.Id,
                MenuItemHidden = page.Hidden
            };


            // A page matching none of the cases keeps Page and Url at the default values
            // MenuItemModel gives them.
            switch (page)
            {
                case IBarcodeCoversheetPage _:
                    {
                        model.Page = MenuItemModel.PageType.BCG;
                        // Controller names are passed as string literals while action names use
                        // nameof, so renaming a controller class also requires changing its
                        // literal here.
                        model.Url = _url.Action(nameof(BCGController.Index), 
                            "BCG",
                            new { urlname = page.Id });

                        break;
                    }
                case IUploadPage _:
                    {
                        model.Page = MenuItemModel.PageType.FUA;
                        model.Url = _url.Action(nameof(FUAController.Index), 
                            "FUA",
                            new { urlname = page.Id });

                        break;
                    }
                // Each page id goes under the name its controller's action reads: urlname, id or
                // pageId.
                case IIndexingPage _:
                    {
                        model.Page = MenuItemModel.PageType.RIA;
                        // The indexing page links to its List action rather than an Index action.
                        model.Url = _url.Action(nameof(RIAController.List), 
                            "RIA",
                            new { pageId = page.Id });

                        break;
                    }
                case ICustomBarcodePage _:
                    {
                        model.Page = MenuItemModel.PageType.CBG;
                        model.Url = _url.Action(nameof(CBGController.Index), 
                            "CBG",
                            new { id = page.Id });

                        break;
                    }
                case IMonitoringPage _:
                    {
                        model.Page = MenuItemModel.PageType.MTF;
                        model.Url = _url.Action(nameof(MTFController.Index), 
                            "MTF",
                            new { urlname = page.Id });

                        break;
                    }
                case IQuickLinkPage _:
                    {
                        model.Page = MenuItemModel.PageType.QLA;
                        model.Url = _url.Action(nameof(QLAController.Index), 
                            "QLA",
                            new { id = page.Id });

                        break;
                    }
                case IFormsPage _:
                {
                    model.Page = MenuItemModel.PageType.DFA;
                    // Form pages link to the Generate action instead of an Index action.
                    model.Url = _url.Action(nameof(DFAController.Generate),
                        "DFA",
                        new { id = page.Id });
                    
                    break;
                }
            }

            // The model is returned even when no case matched, so every page yields a menu item.
            return model;
        }

        #endregion
    }
}
