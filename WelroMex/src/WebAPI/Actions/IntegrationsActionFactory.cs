/*
 * Gives controllers one object for creating the integration actions. Each method forwards its
 * arguments to a factory delegate supplied through the constructor and returns the action that
 * delegate builds. The OAuth callback action takes no arguments, so it is created through a plain
 * Func rather than a Factory delegate.
 */
using System;
using WelroMex.WebAPI.Actions.Integrations;

namespace WelroMex.WebAPI.Actions
{
    public class IntegrationsActionFactory
    {
        private readonly GetAuthorisationParamsAction.Factory _getAuthorisationParamsActionFactory;
        private readonly Func<OAuthCallbackAction> _oAuthCallbackActionFactory;
        private readonly PutCredentialsAction.Factory _putCredentialsActionFactory;

        public IntegrationsActionFactory(GetAuthorisationParamsAction.Factory getAuthorisationParamsActionFactory,
            Func<OAuthCallbackAction> oAuthCallbackActionFactory,
            PutCredentialsAction.Factory putCredentialsActionFactory)
        {
            _getAuthorisationParamsActionFactory = getAuthorisationParamsActionFactory;
            _oAuthCallbackActionFactory = oAuthCallbackActionFactory;
            _putCredentialsActionFactory = putCredentialsActionFactory;
        }

        public GetAuthorisationParamsAction GetAuthorisationParamsAction(string integrationInstanceId) =>
            _getAuthorisationParamsActionFactory.Invoke(integrationInstanceId);

        public OAuthCallbackAction OAuthCallbackAction() =>
            _oAuthCallbackActionFactory.Invoke();

        /// <summary>
        /// The request model is passed to the delegate unchanged, together with the integration
        /// instance id.
        /// </summary>
        public PutCredentialsAction PutCredentialsAction(string integrationInstanceId,
            Controllers.IntegrationCredentialsModel request) =>
            _putCredentialsActionFactory.Invoke(integrationInstanceId, request);
    }
}
