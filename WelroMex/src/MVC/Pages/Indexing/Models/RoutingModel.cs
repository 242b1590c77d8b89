/*
 * Routing options for the view: the target list, the default and current targets, and three flags.
 */
using System.Collections.Generic;

namespace WelroMex.MVC.Pages.Indexing.Models
{
    public class RoutingModel
    {
        public RouteTargetPageModel Default { get; set; }
        /// <summary>
        /// RoutingModelConverter sets neither Current nor RouteCommentsMandatory.
        /// </summary>
        public RouteTargetPageModel Current { get; set; }
        public bool Selectable { get; set; }
        public bool RestrictRouteToGroup { get; set; }

        public bool RouteCommentsMandatory { get; set; }

        public IEnumerable<RouteTargetPageModel> Targets { get; set; }
    }
}
