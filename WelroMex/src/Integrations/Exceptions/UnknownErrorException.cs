/*
 * Wraps any unexpected exception with a generic message; the constructor is internal to this
 * assembly.
 */
using System;

namespace WelroMex.Integrations.Exceptions
{
    internal class UnknownErrorException : IntegrationsClientException
    {
        internal UnknownErrorException(Exception inner) : base("An unhandled exception has occured in the request.", inner) { }
    }
}
