using Client.Utilities;
using CoreLib;
using Gizmo.Client.Logging;
using Microsoft.Extensions.Hosting.WindowsServices;
using Microsoft.Extensions.Logging;
using Serilog;
using Serilog.Core;
using Serilog.Events;
using System;
using System.Collections.Generic;
using System.IO;

namespace Client;

/// <summary>
/// The program's start: logging is set up, then the client application runs on this STA thread.
/// </summary>
public static class EntryPoint
{
    /// <summary>
    /// Environment variable naming the log level (a <see cref="LogLevel"/> name, e.g. Debug).
    /// </summary>
    private const string LOG_LEVEL_VARIABLE = "CLIENT_LOG_LEVEL";
    private const string LOG_OUTPUT_TEMPLATE = "{Timestamp:yyyy-MM-dd HH:mm:ss.fff zzz} [{Level:u3}] [{BuildType} {AssemblyVersion}] {SourceContext}: {Message:lj}{NewLine}{Exception}";

    public static readonly string PROCESS_FULL_FILE_NAME = Environment.ProcessPath;

    public static readonly uint CURRENT_PROCESS_ID = (uint)Environment.ProcessId;

    public static readonly string DEFAULT_CLIENT_DATA_PATH = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Client");

    /// <summary>
    /// True when the service control manager runs the client as a Windows service; a restart is then
    /// left to the service (GizmoClient.Stop).
    /// </summary>
    public static readonly bool ENABLE_CLIENT_SERVICE = WindowsServiceHelpers.IsWindowsService();

    /// <summary>
    /// The session lock's message once a log-off on start is confirmed (GizmoClient.StartAsync).
    /// </summary>
    public const string LockScreenEndSessionUrgent = "Your session has ended. Please log off now.";

    /// <summary>
    /// Serilog's minimum level, starting at the configured level (Error without one); Microsoft's
    /// levels Trace to Critical line up with Serilog's Verbose to Fatal.
    /// </summary>
    public static readonly LoggingLevelSwitch LOG_EVENT_LEVEL = new(TryGetLogLevel(out var logLevel) ? (LogEventLevel)logLevel : LogEventLevel.Error);

    /// <summary>
    /// Framework categories log warnings and above whatever the configured level.
    /// </summary>
    public static readonly IReadOnlyDictionary<string, LogLevel> LOG_OVERRIDES = new Dictionary<string, LogLevel>
    {
        ["Microsoft"] = LogLevel.Warning,
        ["System"] = LogLevel.Warning,
    };

    [STAThread]
    public static int Main()
    {
        Log.Logger = new LoggerConfiguration()
            .MinimumLevel.ControlledBy(LOG_EVENT_LEVEL)
            .Enrich.With(new SourceContextEnricher(), new AssemblyVersionEnricher(), new BuildTypeEnricher())
            .WriteTo.File(Path.Combine(DEFAULT_CLIENT_DATA_PATH, "Logs", "Client.log"), outputTemplate: LOG_OUTPUT_TEMPLATE, rollingInterval: RollingInterval.Day)
            .CreateLogger();
        try
        {
            var application = new ClientApplication();
            application.InitializeComponent();
            // Returns the exit code the client shuts the application down with (GizmoClient.Stop).
            return application.Run();
        }
        finally
        {
            Log.CloseAndFlush();
        }
    }

    public static bool TryGetLogLevel(out LogLevel logLevel)
    {
        return Enum.TryParse(Environment.GetEnvironmentVariable(LOG_LEVEL_VARIABLE), true, out logLevel);
    }

    /// <summary>
    /// The client stops as crashed, giving the machine back first; without a client yet the
    /// application just shuts down with the crash exit code.
    /// </summary>
    public static void CrashExit(Exception exception)
    {
        Log.Fatal(exception, "Client crashed.");
        if (GizmoClient.Current is GizmoClient client)
        {
            client.Stop(crashed: true);
        }
        else
        {
            System.Windows.Application.Current?.Shutdown((int)ProcessExitCode.Crash);
        }
    }

    /// <summary>
    /// Removes what the program set up on the machine for itself: its firewall exception
    /// (added at network start, GizmoClient.OnInitialize). A failure is logged and the uninstall goes on.
    /// </summary>
    public static void Uninstall()
    {
        try
        {
            if (FireWall.IsCurrentAdded())
            {
                FireWall.RemoveCurrentFromExceptions();
            }
        }
        catch (Exception ex)
        {
            Log.Error(ex, "Failed to remove the client's firewall exception.");
        }
    }
}
