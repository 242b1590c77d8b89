/*
 * AutoMapper converter that turns IRoutingOptions into a RoutingModel. It projects each
 * destination to a name and id pair, picks the default from that list and copies the two flags.
 */
using System.Linq;
using AutoMapper;
using WelroMex.Pages.Shared;

namespace WelroMex.MVC.Pages.Indexing.Models
{
    internal class RoutingModelConverter : ITypeConverter<IRoutingOptions, RoutingModel>
    {
        public RoutingModel Convert(IRoutingOptions source, RoutingModel destination, ResolutionContext context)
        {
            destination = destination ?? new RoutingModel();

            // ToList makes Targets and the Default lookup share one list and enumerates the source
            // only once.
            var targets = source.Destinations.Select(p => new RouteTargetPageModel
                {
                    Name = p.Name,
                    Id = p.Id
                })
                .ToList();

            destination.Targets = targets;
            // Matches by id, so Default is null if no destination has the default id. For
            // destinations with ids a and b and a default of b, Default is the b entry.
            destination.Default = targets.FirstOrDefault(model => model.Id == source.Default);
            destination.Selectable = source.Selectable;
            destination.RestrictRouteToGroup = source.RestrictRouteToGroup;

            return destination;
        }
    }
}
