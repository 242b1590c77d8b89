/*
 * Both the enable and the disable request lead into one private method. It parses the instance id,
 * loads the instance from the repository, sets its Enabled flag, awaits the repository update and
 * logs the result.
 */
using System;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using System.Web.Http;
using PriraTor.WebApps.Administration.Payments;
using MediatR;
using Serilog;

namespace WelroMex.API.Administration.Payments.Requests.Handlers
{
    /// <summary>
    /// Turns a provider instance on or off; an unknown instance is answered with 404.
    /// </summary>
    public class SetInstanceEnabledRequestHandler : IRequestHandler<EnableInstanceRequest, Unit>,
        IRequestHandler<DisableInstanceRequest, Unit>
    {
        private readonly IPaymentProviderInstanceRepository _instanceRepository;
        private readonly ILogger _logger = Log.ForContext<SetInstanceEnabledRequestHandler>();

        public SetInstanceEnabledRequestHandler(IPaymentProviderInstanceRepository instanceRepository)
        {
            _instanceRepository = instanceRepository;
        }

        public Task<Unit> Handle(EnableInstanceRequest request, CancellationToken cancellationToken) =>
            setEnabled(request.InstanceId, true);

        public Task<Unit> Handle(DisableInstanceRequest request, CancellationToken cancellationToken) =>
            setEnabled(request.InstanceId, false);

        private async Task<Unit> setEnabled(string instanceId, bool enabled)
        {
            // A string that is not a Guid skips the lookup entirely: "abc" yields null, so it gets
            // the same warning and 404 as an unknown id.
            var instance = Guid.TryParse(instanceId, out var id) ? _instanceRepository.Get(id) : null;
            // An instance the repository still returns but marks Deleted is also treated as not
            // found.
            if (instance == null || instance.Deleted)
            {
                _logger.Warning("Could not find instance {instanceId}", instanceId);
                throw new HttpResponseException(HttpStatusCode.NotFound);
            }

            // The current value is not checked first, so enabling an already enabled instance
            // still writes the update and logs it.
            instance.Enabled = enabled;
            await _instanceRepository.Update(instance);

            _logger.Information("Provider instance {instanceId} enabled: {enabled}", instanceId, enabled);
            return Unit.Value;
        }
    }
}
