/*
 * Defines an exception that can only be built from a message and an inner exception.
 */
using System;

namespace WelroMex.New_Core.Types.Exceptions
{
    public class ScannerTimeoutException : Exception
    {
        public ScannerTimeoutException(string message, Exception innerException) :
            base(message, innerException)
        {
        }
    }
}
