/*
 * Registers a "pageName" template value that reads the page's PageName when the value is
 * requested, not when the dictionary is built.
 */
using PriraTor.WebApps.Administration.Infrastructure.Models.Pages;

namespace WelroMex.Notifications
{
    internal class FAADictionary : NotificationTemplateDictionary
    {
        public FAADictionary(FAAPage approvalsPageBase)
        {
            Add("pageName", () => approvalsPageBase.PageName);
        }
    }
}
