using Serilog.Events;
using Serilog.Core;

namespace Gizmo.Client.Logging
{
    public class BuildTypeEnricher : ILogEventEnricher
    {

        private static readonly bool IS_DEBUG_BUILD;
        private const string DEBUG_STRING = "DEBUG";
        private const string RELEASE_STRING = "RELEASE";

        static BuildTypeEnricher()
        {
#if DEBUG
            IS_DEBUG_BUILD = true;
#endif
        }

        /// <summary>
        /// The label is one of the two constants, picked from the static flag.
        /// </summary>
        private readonly string BUILD_TYPE_STRING = IS_DEBUG_BUILD ? DEBUG_STRING : RELEASE_STRING;

        public void Enrich(LogEvent logEvent, ILogEventPropertyFactory propertyFactory)
        {
            // A BuildType already present on the event is kept.
            logEvent.AddPropertyIfAbsent(propertyFactory.CreateProperty("BuildType", BUILD_TYPE_STRING));
        }
    }
}
