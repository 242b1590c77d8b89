/*
 * Base class for xUnit tests that routes Serilog's global Log.Logger to the test's output in its
 * constructor. CreateFixture builds an AutoMoq fixture and hands FixtureRegistrar a factory that
 * reads that global logger when called.
 */
using AutoFixture;
using AutoFixture.AutoMoq;
using Serilog;
using Serilog.Events;
using Xunit.Abstractions;

namespace PriraTor.Libraries.Testing.Serilog.XunitSink
{
    public abstract class LoggerTest
    {
        protected LoggerTest(ITestOutputHelper helper, LogEventLevel level = LogEventLevel.Debug)
        {
            Log.Logger = helper.CreateXUnit(level);
        }

        protected static IFixture CreateFixture()
        {
            var fixture = new Fixture().Customize(new AutoMoqCustomization {ConfigureMembers = true});
            FixtureRegistrar.Register(fixture, () => Log.Logger);
            return fixture;
        }
    }
}
