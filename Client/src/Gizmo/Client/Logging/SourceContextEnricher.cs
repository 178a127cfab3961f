/*
 * Serilog enricher that sets SourceContext on each log event to the full type name of either the
 * client class or the service class, chosen once by whether the process runs as a Windows service.
 */
using Serilog.Events;
using Serilog.Core;
using Microsoft.Extensions.Hosting.WindowsServices;

namespace Gizmo.Client.Logging
{
    public sealed class SourceContextEnricher : ILogEventEnricher
    {

        private static readonly string SOURCE_CONTEXT_NAME;

        static SourceContextEnricher()
        {
            if (!WindowsServiceHelpers.IsWindowsService())
            {
                SOURCE_CONTEXT_NAME = typeof(global::Client.GizmoClient).FullName;
                return;
            }
            SOURCE_CONTEXT_NAME = typeof(global::Client.ClientService).FullName;
        }

        public void Enrich(LogEvent logEvent, ILogEventPropertyFactory propertyFactory)
        {
            // An existing SourceContext on the event is left unchanged.
            logEvent.AddPropertyIfAbsent(propertyFactory.CreateProperty("SourceContext", SOURCE_CONTEXT_NAME));
        }
    }
}
