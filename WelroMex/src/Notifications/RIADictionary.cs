/*
 * Supplies the pageName placeholder for RIA page notifications. The name is read from the page
 * when the template renders, not when the dictionary is built.
 */
using PriraTor.WebApps.Administration.Infrastructure.Models.Pages;

namespace WelroMex.Notifications
{
    internal class RIADictionary: NotificationTemplateDictionary
    {
        public RIADictionary(RIAPage indexingPageBase)
        {
            this.Add("pageName", () => indexingPageBase.PageName);
        }
    }
}
