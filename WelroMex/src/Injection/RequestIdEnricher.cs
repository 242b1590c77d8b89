/*
 * Tags Serilog events raised during an ASP.NET request with an HttpRequestId property. Each
 * request gets one Guid, kept in HttpContext.Items, so all of its events share that value;
 * EwaEventSink groups its error snapshots by this Guid.
 */
using System;
using System.Web;
using Serilog.Core;
using Serilog.Events;

namespace WelroMex.Injection
{
    internal class RequestIdEnricher : ILogEventEnricher
    {
        public void Enrich(LogEvent logEvent, ILogEventPropertyFactory propertyFactory)
        {
            if (logEvent == null)
                throw new ArgumentNullException(nameof(logEvent));

            if (!TryGetCurrentHttpRequestId(out var requestId))
                return;

            var newProperty = new LogEventProperty("HttpRequestId", new ScalarValue(requestId));
            // If an event already carries an HttpRequestId, that property is kept and this one is
            // dropped.
            logEvent.AddPropertyIfAbsent(newProperty);
        }

        private static bool TryGetCurrentHttpRequestId(out Guid requestId)
        {
            if (HttpContext.Current == null)
            {
                // Next Serilog Sink (Usually)
                requestId = default(Guid);
                return false;
            }

            var id = HttpContext.Current.Items["HttpRequestId"];
            // The first event of a request creates the Guid, and later events in the same request
            // reuse the stored value.
            if (id == null)
                // Use same GUID for all logging events
                HttpContext.Current.Items["HttpRequestId"] = requestId = Guid.NewGuid();
            else requestId = (Guid) id;

            return true;
        }
    }
}
