/*
 * Wraps an inner exception; when a key is passed, the message shows a masked "(***)" marker in
 * place of the key itself.
 */
using System;

namespace WelroMex.Integrations.Exceptions
{
    internal class IntegrationsApiKeyNotValid : IntegrationsClientException
    {
        public IntegrationsApiKeyNotValid(Exception innerException, string key = null)
            : base("API key provided " + (key != null ? "(***) " : string.Empty) + "is missing or invalid", innerException)
        {
        }
    }
}
