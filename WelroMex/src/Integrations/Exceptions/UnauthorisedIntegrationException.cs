/*
 * Client-side exception for missing or invalid connector authorisation, separate from
 * ForbiddenIntegrationException; it stores the given error strings in a read-only property.
 */
using System.Collections.Generic;

namespace WelroMex.Integrations.Exceptions
{
    internal class UnauthorisedIntegrationException : IntegrationsClientException
    {
        public IEnumerable<string> DeserialisedErrors { get; }

        public UnauthorisedIntegrationException(IEnumerable<string> deserialisedErrors)
            : base("Authorisation is Invalid or Missing for this connector")
        {
            DeserialisedErrors = deserialisedErrors;
        }
    }
}
