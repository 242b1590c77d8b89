using System;

namespace PriraTor.WebApps.Licensing.Contracts.Exceptions
{
    /// <summary>
    /// A file handed in as a licence that is no licence file.
    /// </summary>
    public class InvalidLicenseException : Exception
    {
        public InvalidLicenseException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
