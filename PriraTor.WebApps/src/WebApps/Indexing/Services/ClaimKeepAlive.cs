/*
 * Releases item claims whose holders have stopped sending heartbeats. Heartbeat records the last
 * beat per item in an in-memory dictionary, and Clean checks every claim returned by ClaimsQuery
 * against it. A new instance starts with no heartbeats, so its claims are judged by their claim
 * time alone.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using MediatR;
using PriraTor.WebApps.Indexing.Domain.Commands.Item;
using PriraTor.WebApps.Indexing.Queries;
using Serilog;

namespace PriraTor.WebApps.Indexing.Services
{
    /// <summary>
    /// Keeps item claims alive while their pages send heartbeats: a claim whose last heartbeat (or,
    /// without one, whose claim time) is older than the timeout is released.
    /// </summary>
    public class ClaimKeepAlive
    {
        private readonly TimeSpan _timeout;
        private readonly IMediator _mediator;
        private readonly ConcurrentDictionary<Guid, (string User, DateTimeOffset At)> _heartbeats = new ConcurrentDictionary<Guid, (string, DateTimeOffset)>();
        private readonly ILogger _logger = Log.ForContext<ClaimKeepAlive>();

        public ClaimKeepAlive(TimeSpan timeout, IMediator mediator)
        {
            _timeout = timeout;
            _mediator = mediator;
        }

        public Task Heartbeat(Guid itemId, string userId)
        {
            // A later heartbeat for the same item replaces the earlier one, even when it comes
            // from another user.
            _heartbeats[itemId] = (userId, DateTimeOffset.UtcNow);
            return Task.CompletedTask;
        }

        public async Task Clean(CancellationToken cancellationToken)
        {
            // For example, with a 5-minute timeout at 12:00, anything last seen at or before 11:55
            // has expired.
            var expiry = DateTimeOffset.UtcNow - _timeout;
            var claims = await _mediator.Send(new ClaimsQuery(), cancellationToken);

            foreach (var claim in claims)
            {
                // A heartbeat counts only when it comes from the claim's own user. Otherwise the
                // claim's timestamp decides.
                var alive = _heartbeats.TryGetValue(claim.ItemId, out var heartbeat) && heartbeat.User == claim.UserId
                    ? heartbeat.At
                    : claim.Timestamp;
                // Strictly newer survives. A time exactly equal to the expiry is released.
                if (alive > expiry)
                    continue;

                _logger.Debug("Claim of {userId} on {itemId} expired, releasing", claim.UserId, claim.ItemId);
                try
                {
                    await _mediator.Send(new ReleaseClaimCommand(claim.ItemId), cancellationToken);
                    // The heartbeat is dropped only after a successful release. After a failure it
                    // stays, and the claim is checked again on the next Clean.
                    _heartbeats.TryRemove(claim.ItemId, out _);
                }
                catch (Exception ex)
                {
                    // A failed release is logged and does not stop the remaining claims from being
                    // checked.
                    _logger.Warning(ex, "Failed to release claim on {itemId}", claim.ItemId);
                }
            }

            // Heartbeats that have expired and match no current claim are dropped. Fresh
            // heartbeats without a claim are kept.
            foreach (var stale in _heartbeats.Where(h => h.Value.At <= expiry && claims.All(c => c.ItemId != h.Key)).Select(h => h.Key).ToList())
            {
                _heartbeats.TryRemove(stale, out _);
            }
        }
    }
}
