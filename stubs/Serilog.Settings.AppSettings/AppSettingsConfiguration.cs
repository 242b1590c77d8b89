// Stand-in for the Serilog.Settings.AppSettings package, which no registry here serves: reads the
// "serilog:minimum-level" and "serilog:enrich:with-property:NAME" keys of the <appSettings> section.
using System;
using System.Configuration;
using System.Linq;
using Serilog.Configuration;
using Serilog.Events;

namespace Serilog
{
    public static class AppSettingsConfiguration
    {
        public static LoggerConfiguration AppSettings(this LoggerSettingsConfiguration settingConfiguration)
        {
            return settingConfiguration.Settings(new AppSettingsSettings());
        }

        private class AppSettingsSettings : ILoggerSettings
        {
            private const string Prefix = "serilog:";
            private const string Property = "enrich:with-property:";

            public void Configure(LoggerConfiguration loggerConfiguration)
            {
                var settings = ConfigurationManager.AppSettings;
                // Only the minimum-level and enrich:with-property keys act here; the real package
                // also reads serilog:using and serilog:write-to keys to add sinks, which this stub
                // ignores.
                foreach (var key in settings.AllKeys.Where(k => k.StartsWith(Prefix, StringComparison.OrdinalIgnoreCase)))
                {
                    var name = key.Substring(Prefix.Length);
                    if (name.Equals("minimum-level", StringComparison.OrdinalIgnoreCase))
                        loggerConfiguration.MinimumLevel.Is((LogEventLevel)Enum.Parse(typeof(LogEventLevel), settings[key], true));
                    else if (name.StartsWith(Property, StringComparison.OrdinalIgnoreCase))
                        loggerConfiguration.Enrich.WithProperty(name.Substring(Property.Length), settings[key]);
                }
            }
        }
    }
}
