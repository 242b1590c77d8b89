/*
 * Answers a parameterless MediatR request with a search menu model. Its Enabled flag is copied
 * from the ShowRiaSearchBox value in the cached general settings.
 */
using System.Threading;
using System.Threading.Tasks;
using WelroMex.Administration;
using WelroMex.MVC.Partial.Models;
using MediatR;

namespace WelroMex.MVC.Partial.Requests
{
    public class GetSearchMenuRequest : IRequest<SearchMenuModel>
    {
    }

    public class GetSearchMenuRequestHandler : IRequestHandler<GetSearchMenuRequest, SearchMenuModel>
    {
        private readonly SettingsManager _settingsManager;

        public GetSearchMenuRequestHandler(SettingsManager settingsManager)
        {
            _settingsManager = settingsManager;
        }
        
        public Task<SearchMenuModel> Handle(GetSearchMenuRequest request, CancellationToken cancellationToken)
        {
            // Completes synchronously and reads the cached settings on every call, so the handler
            // keeps no copy of the flag.
            return Task.FromResult(new SearchMenuModel()
            {
                Enabled = _settingsManager.Cached.GeneralSettings.ShowRiaSearchBox
            });
        }
    }
}
