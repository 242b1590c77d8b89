using PriraTor.IntegrationServices.Client;

namespace WelroMex.WebAPI.Models.Integrations
{
    /// <summary>
    /// How the user signs in to an integration: for OAuth, the address to open and the address
    /// the sign-in comes back to.
    /// </summary>
    public class GetAuthorisationParamsResponseModel
    {
        public ClientAuthorisationType Type { get; set; }

        public string AuthorisationUrl { get; set; }

        public string RedirectUrl { get; set; }
    }
}
