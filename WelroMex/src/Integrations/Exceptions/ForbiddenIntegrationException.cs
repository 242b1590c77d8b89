/*
 * Client-side exception for rejected connector authorisation; it uses a fixed message and keeps
 * the given error strings in a read-only property.
 */
using System.Collections.Generic;

namespace WelroMex.Integrations.Exceptions
{
    internal class ForbiddenIntegrationException : IntegrationsClientException
    {
        public IEnumerable<string> DeserialisedErrors { get; }

        public ForbiddenIntegrationException(IEnumerable<string> deserialisedErrors)
            : base("Provided authorisation for this connector is invalid.")
        {
            DeserialisedErrors = deserialisedErrors;
        }
    }
}
