/*
 * Lets a caller time a block with a using statement: Time creates a Timing whose stopwatch starts
 * as the object is built, and Dispose stops it and writes the elapsed milliseconds, to one decimal
 * place, as a debug event carrying the operation name.
 */
using System;
using System.Diagnostics;
using Serilog;

namespace PriraTor.WebApps.SDK.Core.Serilog
{
    public static class LoggerExtensions
    {
        /// <summary>
        /// Times an operation: disposing the result logs, at debug level, how long it took since
        /// this call.
        /// </summary>
        public static IDisposable Time(this ILogger logger, string operation) => new Timing(logger, operation);

        private sealed class Timing : IDisposable
        {
            private readonly ILogger _logger;
            private readonly string _operation;
            /// <summary>
            /// Started in the field initializer, so timing begins when Time constructs the object.
            /// </summary>
            private readonly Stopwatch _stopwatch = Stopwatch.StartNew();

            public Timing(ILogger logger, string operation)
            {
                _logger = logger;
                _operation = operation;
            }

            public void Dispose()
            {
                _stopwatch.Stop();
                _logger.Debug("{Operation} completed in {Elapsed:0.0} ms", _operation, _stopwatch.Elapsed.TotalMilliseconds);
            }
        }
    }
}
