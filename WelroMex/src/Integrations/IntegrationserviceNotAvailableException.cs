/*
 * Declares two parameterless exception types for integration failures, one with a fixed
 * unavailable-service message, one with Exception's default message.
 */
using System;

namespace WelroMex.Integrations
{
    class IntegrationserviceNotAvailableException : Exception
    {
        public IntegrationserviceNotAvailableException() : base("Requested connector service is unavailable at this time.")
        {

        }

    }

    public class IntegrationsForbiddenException : Exception
    {
        public IntegrationsForbiddenException()
        {
        }
    }
}
