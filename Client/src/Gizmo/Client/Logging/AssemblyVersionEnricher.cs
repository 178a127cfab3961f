/*
 * Serilog enricher that adds the executing assembly's version to each log event as an
 * AssemblyVersion property.
 */
using Serilog.Events;
using Serilog.Core;
using System;
using System.Reflection;

namespace Gizmo.Client.Logging
{
    public class AssemblyVersionEnricher : ILogEventEnricher
    {

        private static readonly Version ASSEMBLY_VERSION = Assembly.GetExecutingAssembly().GetName().Version;

        public void Enrich(LogEvent logEvent, ILogEventPropertyFactory propertyFactory)
        {
            // An AssemblyVersion already on the event is kept.
            logEvent.AddPropertyIfAbsent(propertyFactory.CreateProperty("AssemblyVersion", ASSEMBLY_VERSION));
        }
    }
}
