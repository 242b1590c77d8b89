/*
 * Serilog sink that writes each log event to the xUnit test output as one line: a local timestamp
 * in round-trip format, the level name and the rendered message.
 */
using System;
using System.Linq;
using Serilog.Core;
using Serilog.Events;
using Xunit.Abstractions;

namespace PriraTor.Libraries.Testing.Serilog.XunitSink
{
    public class XUnitSink : ILogEventSink
    {
        private readonly ITestOutputHelper _output;

        public XUnitSink(ITestOutputHelper output)
        {
            _output = output;
        }

        public void Emit(LogEvent logEvent)
        {
            // The timestamp is read when the line is written, not taken from logEvent.Timestamp,
            // and an exception attached to the event is not written.
            _output.WriteLine(
                $"{DateTime.Now:O} [{logEvent.Level:G}] {logEvent.RenderMessage()}");
        }

        private string BuildContext(LogEvent logEvent)
        {
            var props =
                logEvent.Properties.Where(p => p.Key.Equals("NDC"))
                    .Select(kvp => kvp.Value)
                    .ToList();

            return props.Count != 0 ? "[" + string.Join(":", props) + "]" : string.Empty;
        }
    }
}
