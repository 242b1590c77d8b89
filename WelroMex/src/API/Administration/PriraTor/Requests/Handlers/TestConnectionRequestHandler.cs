/*
 * Tests a server address and key by asking for its routes, and turns the outcome into a success or
 * failure result instead of an exception. An invalid address fails early without calling the
 * service. Any exception from the call is logged, and its message becomes the reason.
 */
using PriraTor.WebApps.Integrations.PriraTor;
using WelroMex.API.Administration.PriraTorServer.Models;
using MediatR;
using Serilog;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace WelroMex.API.Administration.PriraTorServer.Requests.Handlers
{
    internal class TestConnectionRequest : IRequest<PriraTorServerTestResult>
    {
        public TestConnectionRequest(PriraTorServerTestRequest model)
        {
            Model = model;
        }

        public PriraTorServerTestRequest Model { get; }
    }

    internal class TestConnectionRequestHandler : IRequestHandler<TestConnectionRequest, PriraTorServerTestResult>
    {
        private readonly ILogger _logger = Log.ForContext<TestConnectionRequestHandler>();

        private readonly IPriraTorServerService _service;

        public TestConnectionRequestHandler(IPriraTorServerService service)
        {
            _service = service;
        }

        public async Task<PriraTorServerTestResult> Handle(TestConnectionRequest request, CancellationToken cancellationToken)
        {
            try
            {
                // Only absolute URIs pass, so a relative string such as server/api, or a null
                // address, yields the fixed invalid-address result.
                if (!Uri.TryCreate(request.Model.Address, UriKind.Absolute, out var address))
                {
                    return new PriraTorServerTestResult
                    {
                        IsSuccess = false,
                        Reason = "Target address is not valid"
                    };
                }

                // The returned routes are discarded; success means only that the call completed
                // without throwing.
                await _service.GetRoutes(address, request.Model.Key, cancellationToken);
                return new PriraTorServerTestResult
                {
                    IsSuccess = true
                };
            }
            catch (Exception ex)
            {
                // Every exception is caught here, including cancellation and a null Model, and it
                // is logged at Information level instead of being rethrown.
                _logger.Information(ex, "Test has failed. Returning error result");
                return new PriraTorServerTestResult
                {
                    IsSuccess = false,
                    Reason = ex.Message
                };
            }
        }
    }
}
