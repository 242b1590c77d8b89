/*
 * Flat page shape returned by the app-pages endpoints, with one static helper that copies an
 * IAppPage into it.
 */
using PriraTor.WebApps.Administration.Infrastructure.Models.Pages;
using System.ComponentModel;

namespace WelroMex.API.Administration.AppPages.Models
{
    public class AppPageModel
    {
        public string Id { get; set; }
        public PriraTor.WebApps.Administration.Infrastructure.Pages.PageType Type { get; set; }
        public string Name { get; set; }
        public string Url { get; set; }
        public string Description { get; set; }
        public bool Enabled { get; set; }

        /// <summary>
        /// Copies six values one to one, mapping PageType to Type and UrlName to Url. A null
        /// appPage throws NullReferenceException.
        /// </summary>
        public static AppPageModel ConvertToAppPageModel(IAppPage appPage)
        {
            return new AppPageModel 
            {
                Id=appPage.Id,
                Description=appPage.Description,
                Name=appPage.Name,
                Type=appPage.PageType,
                Url=appPage.UrlName,
                Enabled = appPage.Enabled
            };
        }
        
    }
}
