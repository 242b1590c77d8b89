/*
 * Service-side error under IntegrationsServiceException with one fixed message about request
 * processing; it keeps the given error strings read-only.
 */
using System.Collections.Generic;

namespace WelroMex.Integrations.Exceptions
{
    internal class IntergationsServiceErrorException : IntegrationsServiceException
    {
        public IEnumerable<string> DeserialisedErrors { get; }

        public IntergationsServiceErrorException(IEnumerable<string> deserialisedErrors) : base("Integration encountered an error in processing the request.")
        {
            DeserialisedErrors = deserialisedErrors;
        }
    }
}
