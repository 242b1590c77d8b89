/*
 * Declares a named logger source with nested and mapped logging contexts returned as IDisposable,
 * an internal log sink taking a deferred message, and six severity levels from Trace to Fatal.
 */
using System;

namespace WelroMex.Logging
{
    public interface ILogProvider
    {
        Logger GetLogger(string name);
        IDisposable OpenNestedContext(string message);
        IDisposable OpenMappedContext(string key, string value);
    }

    internal interface ILog
    {
        bool Log(LogLevel logLevel, Func<string> messageFunc, Exception exception = null,
            params object[] formatParameters);
    }

    public enum LogLevel
    {
        Trace,
        Debug,
        Info,
        Warn,
        Error,
        Fatal
    }
}
