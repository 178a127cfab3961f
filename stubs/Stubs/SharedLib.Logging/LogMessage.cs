// Stand-in for the shared library's log message (SharedLib.Logging, outside library, not available): one
// entry of the client's log that it sends to the server.
namespace SharedLib.Logging
{
    public class LogMessage
    {
        public DateTime Time { get; set; }

        public LogCategories Category { get; set; }

        public EventTypes Type { get; set; }

        public string Message { get; set; }

        public Exception Exception { get; set; }
    }
}
