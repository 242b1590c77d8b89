using System.Collections.Generic;

namespace PriraTor.IntegrationServices.Client
{
    /// <summary>
    /// The user's own authorisation at the outside system (e.g. an OAuth access token), passed on
    /// with each request of that user.
    /// </summary>
    public class ClientAuthorisation
    {
        public ClientAuthorisationType Type { get; set; }

        public string AccessToken { get; set; }

        public string TokenType { get; set; }
    }

    public enum ClientAuthorisationType
    {
        None,
        OAuth
    }

    public class CheckUserAuthRequest : ConnectorRequest
    {
    }

    public class CheckUserAuthResponse : ConnectorResponse<CheckUserAuthResponseStatusCode>
    {
    }

    public enum CheckUserAuthResponseStatusCode
    {
        Success,
        NotAuthorised,
        Error
    }

    public class GetInteractiveAuthorisationParametersRequest
    {
        public IEnumerable<SettingValue> ConnectionSettings { get; set; }
    }

    /// <summary>
    /// How a user signs in to the outside system interactively; Type None means no sign-in is
    /// needed.
    /// </summary>
    public class InteractiveAuthorisationParameters
    {
        public InteractiveAuthorisationParametersType? Type { get; set; }

        public OAuth2AuthorisationParameters OAuth { get; set; }
    }

    public enum InteractiveAuthorisationParametersType
    {
        None,
        OAuth
    }

    /// <summary>
    /// The OAuth 2 client registration of the connector: where the user is sent and where the
    /// code is exchanged for a token.
    /// </summary>
    public class OAuth2AuthorisationParameters
    {
        public string ClientId { get; set; }

        public string ClientSecret { get; set; }

        public string RedirectUri { get; set; }

        public string Scope { get; set; }

        public OAuth2AuthorisationParametersGrantType? GrantType { get; set; }

        public string AuthorizationEndpointUri { get; set; }

        public string TokenEndpointUri { get; set; }
    }

    public enum OAuth2AuthorisationParametersGrantType
    {
        AuthorizationCode,
        Implicit
    }
}
