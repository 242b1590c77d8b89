/*
 * Uploads one set of files to a target by trying each instance that PriraTorTargets.Resolve
 * returns, in that order, until one accepts them. For each instance it builds a client from the
 * instance endpoint and lists that instance's routes. It then picks the route matching the given
 * id, or else the given name, and uploads to it. The first success returns. Each failure is logged
 * and kept, and when no instance succeeds they are thrown together as one AggregateException.
 */
using System;
using System.Collections.Generic;
using System.IO.Abstractions;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Serilog;

namespace PriraTor.WebApps.Integrations.PriraTor
{
    /// <summary>
    /// Tries the target's instances in turn until one takes the files. On each, the route is the
    /// one with the given id, else the one with the given name (route ids differ between the
    /// members of a pool, names do not).
    /// </summary>
    public class PriraTorServerUploadFacade : IPriraTorServerUploadFacade
    {
        private readonly ILogger _logger = Log.ForContext<PriraTorServerUploadFacade>();
        private readonly IPriraTorServerService _service;

        public PriraTorServerUploadFacade(IPriraTorServerService service)
        {
            _service = service;
        }

        public async Task Upload(Guid targetId, TargetRoute route, IEnumerable<IFileInfo> files, CancellationToken cancellationToken)
        {
            // Materialised once so that a single-pass sequence can be sent again to the next
            // instance after a failure, and so the logged count is that of the list actually sent.
            var fileList = files.ToList();
            var failures = new List<Exception>();
            foreach (var instance in await PriraTorTargets.Resolve(_service, targetId, cancellationToken).ConfigureAwait(false))
            {
                try
                {
                    // A malformed endpoint throws here, inside the try, and counts as a failure of
                    // this instance only.
                    var client = new PriraTorServerClient(new Uri(instance.Endpoint));
                    var routes = (await client.GetRoutes(cancellationToken).ConfigureAwait(false)).ToList();
                    // An empty id never matches, so a route given only by name falls to the name
                    // lookup, which ignores case: "Inbox" matches "INBOX".
                    var target = routes.FirstOrDefault(r => route.Id != Guid.Empty && r.Id == route.Id)
                                 ?? routes.FirstOrDefault(r => !string.IsNullOrEmpty(route.Name) && string.Equals(r.Name, route.Name, StringComparison.OrdinalIgnoreCase));
                    if (target == null)
                    {
                        throw new InvalidOperationException($"PriraTor server {instance.Name} has no route {route.Id} or {route.Name}");
                    }

                    _logger.Debug("Uploading {count} files to {instance} route {route}", fileList.Count, instance.Name, target.Name);
                    await client.Upload(target.Id, fileList, cancellationToken).ConfigureAwait(false);
                    _logger.Information("Uploaded {count} files to PriraTor server {instance} route {route}", fileList.Count, instance.Name, target.Name);
                    // Returning here ends the search, so later instances are not tried.
                    return;
                }
                catch (Exception e) when (!cancellationToken.IsCancellationRequested)
                {
                    // The filter on the catch lets exceptions through once cancellation is
                    // requested, so a cancelled upload leaves the loop instead of trying the next
                    // instance.
                    _logger.Warning(e, "Upload to PriraTor server {instance} failed", instance.Name);
                    failures.Add(e);
                }
            }

            // Reached only when no instance succeeded; with no instances at all the inner
            // exception list is empty.
            throw new AggregateException($"No PriraTor server of target {targetId} took the upload", failures);
        }
    }
}
