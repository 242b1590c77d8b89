/*
 * Unlike the other exceptions here, it passes no message to its base constructor; the error
 * strings sit in a settable property.
 */
using System.Collections.Generic;

namespace WelroMex.Integrations.Exceptions
{
    internal class SearchNotFoundException : IntegrationsClientException
    {
        public IEnumerable<string> DeserialisedErrors { get; set; }

        public SearchNotFoundException(IEnumerable<string> deserialisedErrors)
        {
            DeserialisedErrors = deserialisedErrors;
        }
    }
}
