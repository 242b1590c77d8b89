/*
 * Gives page commands a settable app page of any page type.
 */
using System.Net.Http;
using static WelroMex.Helpers;
using WelroMex.Models.Settings.AppPages;

namespace WelroMex.New_Business.Contexts.Pages
{
    public interface IAppPageContext
    {
        IAppPage Page { get; set; }

    }
}
