/*
 * Sets up the process-wide Serilog logger, which writes to a shared rolling file under
 * App_Data/Logs and tags every event with the product version and the machine name.
 */
using System;
using System.Diagnostics;
using System.Reflection;
using System.Web;
using Serilog;
using System.Web.Hosting;
using Serilog.Core;
using ILogger = Serilog.ILogger;

namespace WelroMex.Logging
{
    public static class Logger
    {
        public static LoggingLevelSwitch LevelSwitch { get; } = new LoggingLevelSwitch(Serilog.Events.LogEventLevel.Information)
        {
            MinimumLevel = Serilog.Events.LogEventLevel.Information
        };

        private static bool selfLogging = false;

        /// <summary>
        /// Product version read from the file metadata of the assembly that contains Logger, and
        /// attached to each event as "version".
        /// </summary>
        private static readonly string InformationalVersion = FileVersionInfo.GetVersionInfo(Assembly.GetAssembly(typeof(Logger)).Location).ProductVersion;

        /// <summary>
        /// Shows the level as three upper-case letters, renders string values literally and
        /// structured values as JSON.
        /// </summary>
        private const string MessageTemplate =
            "{Timestamp} [{Level:u3}] [{SourceContext}] {Message:lj}{NewLine}{Exception}";

        public static void BootstrapLogger()
        {
            var filename = HostingEnvironment.MapPath("~/App_Data/Logs/global.log");

            // shared: true lets several processes write to the same log file; sink and level
            // settings are also read from appSettings and from ConfigurationLoader.Instance.
            Log.Logger = new LoggerConfiguration()
                .Enrich.WithProperty("SourceContext", "root")
                .ReadFrom.AppSettings()
                .WriteTo.RollingFile(filename, outputTemplate: MessageTemplate, shared: true)
                .Enrich.WithProperty("version", InformationalVersion)
                .Enrich.WithMachineName()
                .ReadFrom.Configuration(ConfigurationLoader.Instance)
                .CreateLogger();
        }
    }
}
