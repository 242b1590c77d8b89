/*
 * Declares an exception type whose constructors pass a message, and optionally a causing
 * exception, to Exception.
 */
using System;


namespace WelroMex.New_Core.Types.Exceptions
{
    public class FilterHelperException : Exception
    {
        /// <summary>
        /// The cause is kept as InnerException, so its stack trace stays reachable.
        /// </summary>
        public FilterHelperException(string message, Exception innerException) : base(message, innerException)
        {
        }

        public FilterHelperException(string message) : base(message)
        {
        }
    }
}
