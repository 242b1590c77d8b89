/*
 * Base for service-side errors; it only forwards a message to Exception.
 */
using System;

namespace WelroMex.Integrations.Exceptions
{
    internal class IntegrationsServiceException : Exception
    {
        public IntegrationsServiceException(string message) : base(message) { }
    }
}
