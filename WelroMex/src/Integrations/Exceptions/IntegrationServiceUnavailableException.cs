/*
 * Derives directly from Exception, not IntegrationsClientException, so a handler catching only
 * that client base will not catch it; it carries error strings with a public setter.
 */
using System;
using System.Collections.Generic;

namespace WelroMex.Integrations.Exceptions
{
    internal class IntegrationServiceUnavailableException : Exception
    {
        public IEnumerable<string> DeserialisedErrors { get; set; }

        public IntegrationServiceUnavailableException(IEnumerable<string> deserialisedErrors)
            : base("Integration is currently unavailable, or in an errornous state.")
        {
            DeserialisedErrors = deserialisedErrors;
        }
    }
}
