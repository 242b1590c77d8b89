// Stand-in for MassTransit's Serilog integration package, which no registry here serves: hands MassTransit's
// logging on to Serilog through Serilog.Extensions.Logging.
using MassTransit.Context;
using Serilog.Extensions.Logging;

namespace MassTransit
{
    public static class SerilogBusConfiguration
    {
        public static void UseSerilog(this IBusFactoryConfigurator configurator)
        {
            LogContext.ConfigureCurrentLogContext(new SerilogLoggerFactory());
        }
    }
}
