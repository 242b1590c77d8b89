using System;

namespace WelroMex.New_Core.Types.Internal
{
    public class ScannerSessionNotFoundException : Exception
    {
        public ScannerSessionNotFoundException() : base()
        {
        }
    }

    public class ScannerDriverCommunicationException : Exception
    {
        public ScannerDriverCommunicationException() : base()
        {
        }
        /// <summary>
        /// The response is accepted but not passed to the base exception.
        /// </summary>
        public ScannerDriverCommunicationException(System.Net.Http.HttpResponseMessage response) : base()
        {
        }
    }
}

namespace WelroMex.New_Core.Types.Exceptions
{
    public class ScannerDriverNotFoundException : Exception
    {
        /// <summary>
        /// Carries a fixed message, so callers need not supply one.
        /// </summary>
        public ScannerDriverNotFoundException() : base("Scanner driver not found") { }
    }

    /// <summary>
    /// This type and the two after it are internal to this assembly.
    /// </summary>
    class ScannerInStandbyException : Exception
    {
        public ScannerInStandbyException() : base() { }
    }

    class ScannerInUseException : Exception
    {
        const string MessageString = "Scanner instance is currently in use by another user";
        public ScannerInUseException() : base(MessageString)
        {
        }
        /// <summary>
        /// Shares the fixed message with the parameterless constructor and keeps the cause as
        /// InnerException.
        /// </summary>
        public ScannerInUseException(Exception innerException) : base(MessageString, innerException)
        {
        }
    }


    class ScannerNotFoundException : Exception
    {
        public ScannerNotFoundException() : base()
        {
        }
    }
}
