/*
 * Builds its message from name and address, e.g. name "page" and address "/a/b" give: Could not
 * find resource (page) at "/a/b".
 */
using System;

namespace WelroMex.Integrations.Exceptions
{
    internal class IntegrationsResourceNotFoundException : IntegrationsClientException
    {
        public IntegrationsResourceNotFoundException(string resourceName, string resourceAddress, Exception inner = null) : base($"Could not find resource ({resourceName}) at \"{resourceAddress}\"", inner)
        {

        }
    }
}
