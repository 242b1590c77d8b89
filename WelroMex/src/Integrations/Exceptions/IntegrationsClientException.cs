using System;

namespace WelroMex.Integrations.Exceptions
{
    /// <summary>
    /// Class to store exceptions returned by the server. 
    /// </summary>
    internal class IntegrationsClientException : Exception
    {
        /// <summary>
        /// These are the standard exception constructors. The class is internal, so only this
        /// assembly can throw or catch it by type.
        /// </summary>
        public IntegrationsClientException() { }
        public IntegrationsClientException(string message) : base(message) { }
        public IntegrationsClientException(string message, Exception innerException) : base(message, innerException) { }
    }
}
