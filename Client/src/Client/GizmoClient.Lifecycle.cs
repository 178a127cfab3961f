using callback.CBFSFilter;
using CoreLib;
using CoreLib.Net;
using Gizmo.UI;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.Win32;
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using Win32API.Helpers;

namespace Client;

/// <summary>
/// The client's start-up and connection joints: from StartAsync to the networking start (OnStartup),
/// the connect attempts with their outcome, the ready state, and the system events it follows.
/// </summary>
public sealed partial class GizmoClient
{
    private const int ERROR_ACCESS_DENIED = 5;

    public static readonly OperatingSystem OPERATING_SYSTEM = Environment.OSVersion;

#if DEBUG
    public const string COMPILE_MODE = "DEBUG";
#else
    public const string COMPILE_MODE = "RELEASE";
#endif

    /// <summary>
    /// Whether the user has given no input for the idle time (30 seconds); checked every half second
    /// from the start (OnStartup).
    /// </summary>
    public bool IsUserIdle
    {
        get => _isUserIdle;
        private set
        {
            if (_isUserIdle != value)
            {
                SetProperty(ref _isUserIdle, value);
                UserIdleChange?.Invoke(this, new UserIdleEventArgs());
            }
        }
    }

    /// <summary>
    /// The client reaches the server over a socket or a web socket (Connect), never over a named pipe.
    /// </summary>
    private bool IsNamedPipeConnection => false;

    /// <summary>
    /// The networking start (OnStartup): settings, drivers, security, connection settings, the first
    /// connect and the offline fallback. A failure ends the start with its message; success gives null.
    /// </summary>
    private async Task<string> InitializeNetworking(string[] args)
    {
        try
        {
            await OnStartup(args);
            return null;
        }
        catch (Exception ex)
        {
            Logger.LogCritical(ex, "Network initialization failed.");
            return ex.Message;
        }
    }

    /// <summary>
    /// Connects to the server off the calling thread, then reports the outcome through
    /// ConnectSuccessful or ConnectFailed.
    /// </summary>
    private void TryConnect(bool randomDelay)
    {
        Task.Run(async () =>
        {
            Connect(false, randomDelay);
            if (IsConnected)
                await RaiseConnectSuccessful(new ConnectEventArgs());
            else
                await RaiseConnectFailed(new ConnectEventArgs());
        }).ContinueWith(task => Logger.LogError(task.Exception, "Connect outcome handler error."), TaskContinuationOptions.OnlyOnFaulted);
    }

    /// <summary>
    /// The client is set up, with settings from the server or from the cache (OnStartup's connection
    /// time-out): the shell window takes the splash's place, filling the screen's working area as
    /// outside full screen (ExitShellFromFullScreenModeAsync), the client is marked initialized and
    /// StartUp is raised.
    /// </summary>
    private void Ready()
    {
        // Marked only once the UI thread has shown the shell, so it follows a start-up still ending
        // there (StartAsync's Uninitialize).
        Application.Dispatcher.Invoke(() =>
        {
            var hostWindow = _serviceProvider.GetRequiredService<IHostWindow>();
            var shellWindow = (Window)hostWindow;
            shellWindow.Show();
            _shellWindow = shellWindow;
            _shellWindowHandle = hostWindow.Handle;
            WindowHelper.FitToBounds(_shellWindowHandle, System.Windows.Forms.Screen.PrimaryScreen.WorkingArea);
            _shellSourceInitTask.TrySetResult();
            SplashViewModel.Close();
        });
        IsInitialized = true;
        StartUp?.Invoke(this, new StartUpEventArgs());
    }

    /// <summary>
    /// The counterpart of Ready: the client is no longer set up. Its caller (StartAsync) has shown the
    /// splash and closed the shell window already.
    /// </summary>
    private void Uninitialize()
    {
        IsInitialized = false;
    }

    /// <summary>
    /// The shell window is to go (Stop, the end of StartAsync): it is closed if still open and the
    /// client lets go of it.
    /// </summary>
    private void OnShellWindowClose()
    {
        var shellWindow = Interlocked.Exchange(ref _shellWindow, null);
        _shellWindowHandle = IntPtr.Zero;
        shellWindow?.Dispatcher.Invoke(shellWindow.Close);
    }

    /// <summary>
    /// From now on the processes started and ended on the machine are traced in the log.
    /// </summary>
    private void InitProcessTrace()
    {
        _traceUserProcesses = true;
    }

    private void ProcessCreationEvent(object? sender, CbprocessProcessCreationEventArgs e)
    {
        if (_traceUserProcesses)
            Logger.LogTrace("Process {processId} started by {parentProcessId}: {imageFileName} {commandLine}", e.ProcessId, e.ParentProcessId, e.ImageFileName, e.CommandLine);
    }

    private void OnProcessTermination(object? sender, CbprocessProcessTerminationEventArgs e)
    {
        if (_traceUserProcesses)
            Logger.LogTrace("Process {processId} ended: {imageFileName}", e.ProcessId, e.ImageFileName);
    }

    /// <summary>
    /// The registry filter only covers the keys of the driver service its rule names (OnStartup):
    /// opening them is refused, so that driver cannot be set up.
    /// </summary>
    private void RegistryOnBeforeOpenKey(object? sender, CbregistryBeforeOpenKeyEventArgs e)
    {
        e.ResultCode = ERROR_ACCESS_DENIED;
    }

    private void OnUserIdleTimerCallBack(object? state)
    {
        lock (_userIdleTimerLock)
        {
            try
            {
                IsUserIdle = GizmoShell.Shell.LastUserInput >= _userIdleTime;
            }
            catch (Exception ex)
            {
                Logger.LogError(ex, "Failed to determine system user idle state.");
            }
        }
    }

    /// <summary>
    /// A new address can mean a network just joined: the connect is tried at once rather than on the
    /// connection timer's next tick, under the same conditions.
    /// </summary>
    private void OnNetworkAddressChanged(object? sender, EventArgs e)
    {
        if (!IsConnecting && Settings.Connection.IsInitialized && !StreamConnection.IsConnected)
            TryConnect(false);
    }

    /// <summary>
    /// Windows ends the user's session: the client stops as forced off, as on SessionEnded.
    /// </summary>
    private void OnSessionEnding(object sender, SessionEndingCancelEventArgs e)
    {
        Stop(false, false, ProcessExitCode.ForceLogoff);
    }

    /// <summary>
    /// A screen added or changed gets an Explorer taskbar of its own.
    /// </summary>
    private void OnDisplaySettingsChanged(object? sender, EventArgs e)
    {
        HideExplorerWindows();
    }

    /// <summary>
    /// A changed taskbar or desktop preference can bring Explorer's taskbars back.
    /// </summary>
    private void OnUserPreferenceChanged(object sender, UserPreferenceChangedEventArgs e)
    {
        HideExplorerWindows();
    }

    /// <summary>
    /// With security on, Explorer's taskbars stay hidden, as the start left them (OnStartup).
    /// </summary>
    private void HideExplorerWindows()
    {
        try
        {
            if (IsSecurityEnabled && GizmoShell.Shell.IsExploreTrayWindowCreated())
                GizmoShell.Shell.TryHideExplorerWindows(true);
        }
        catch (Exception ex)
        {
            Logger.LogError(ex, "Failed to hide explorer windows.");
        }
    }
}
