/*
 * Routing choices: a default, whether selection is allowed, a group restriction flag, and the
 * destination pages.
 */
using System.Collections.Generic;

namespace WelroMex.Pages.Shared
{
    internal interface IRoutingOptions
    {
        string Default { get; }
        bool Selectable { get; }
        bool RestrictRouteToGroup { get; }
        IEnumerable<IPage> Destinations { get; }
    }
}
