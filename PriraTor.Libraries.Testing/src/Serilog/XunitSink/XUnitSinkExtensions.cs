/*
 * Builds a Serilog logger that writes to an xUnit test's output through XUnitSink.
 */
using Serilog;
using Serilog.Events;
using Xunit.Abstractions;

namespace PriraTor.Libraries.Testing.Serilog.XunitSink
{
    public static class XUnitSinkExtensions
    {

        /// <summary>
        /// Has no access modifier and so is private; only CreateXUnit reaches it.
        /// </summary>
        static LoggerConfiguration AddXUnit(
            this LoggerConfiguration configuration,
            ITestOutputHelper outputHelper,
            LogEventLevel minimumLevel = LogEventLevel.Verbose)
        {
            // The sink itself accepts every level, so the only filter is the pipeline minimum set
            // by MinimumLevel.Is.
            return configuration.WriteTo.Sink(new XUnitSink(outputHelper), LogEventLevel.Verbose)
                .MinimumLevel.Is(minimumLevel);
        }

        public static ILogger CreateXUnit(this ITestOutputHelper helper,
            LogEventLevel  minimumLevel = LogEventLevel.Verbose)
        {
           // FromLogContext adds properties pushed onto Serilog's LogContext to each event.
           return new LoggerConfiguration()
               .AddXUnit(helper, minimumLevel)
               .Enrich.FromLogContext()
               .CreateLogger();
        }
    }
}
