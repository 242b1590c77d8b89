using System;

namespace PriraTor.WebApps.Util.Exceptions
{
    /// <summary>
    /// A placeholder could not be parsed or evaluated.
    /// </summary>
    public class FilterHelperException : Exception
    {
        public FilterHelperException(string message) : base(message)
        {
        }

        public FilterHelperException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
