/*
 * Declares AuthenticationProviderModel as a class with no members.
 */
using System.Web;
using static WelroMex.Helpers;
using WelroMex.Models.Settings.AppPages;
using WelroMex.Models.Settings.Fields;

namespace WelroMex.Models.Administration
{
    public class AuthenticationProviderModel
    {
    }
}
