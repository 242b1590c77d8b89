/*
 * Adds a default route page, a flag that lets users choose the route, and the list of possible
 * destination pages.
 */
using System.Collections.Generic;

namespace WelroMex.Models.Settings.AppPages
{ 
    public interface IRouteablePage : IAppPage
    {
        string DefaultRoutePage { get; set; }
        bool UserSelectablePageRoute { get; set; }
        ICollection<AppPage> GetAvailableDestinationPages();
    }
}
