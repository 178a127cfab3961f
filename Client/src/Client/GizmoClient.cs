/*
 * Acts as the client's central object. The constructor registers the instance as the global client
 * and subscribes to app-domain, WPF dispatcher, screen-capture and system session and display
 * events. StartAsync shows the splash, creates the file and registry filter objects, initializes
 * restrictions and networking, and starts a connection attempt. It then pumps the dispatcher's
 * invoke queue in 300 ms slices while start-up checks run, and its finally blocks close the client
 * and remove the temporary event handlers. Stop runs an ordered shutdown once: raise ShutDown,
 * clear mappings, stop the filters, tear down security, and deinitialize networking, before ending
 * the WPF application with a chosen exit code. Settings, the group configuration and the profile
 * collections are created lazily, and settings and profile changes also publish environment
 * variables.
 */
using CoreLib;
using CoreLib.Cryptography;
using CoreLib.Diagnostics;
using CoreLib.Extensions;
using CoreLib.Hooking;
using CoreLib.InteropServices;
using CoreLib.Net;
using CoreLib.Net.Dispatcher;
using CoreLib.Net.Protocol;
using CoreLib.Threading;
using CoreLib.Tools;
using CoreLib.WindowsAPI;
using CyClone.Core;
using DataInterfaces;
using GizmoShell;
using Microsoft.AspNetCore.Components.WebView;
using Microsoft.AspNetCore.Components.WebView.Wpf;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.FileProviders;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Microsoft.IO;
using Microsoft.Win32;
using NetLib;
using SharedLib;
using SharedLib.Applications;
using SharedLib.Configuration;
using SharedLib.Management;
using SharedLib.NativeAPI;
using SharedLib.Plugins;
using SharedLib.Protocol;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Threading;
using System.Threading.Tasks;
using callback.CBFSFilter;
using static CoreLib.WindowsAPI.NativeConstants;

namespace Client
{
    [Export(typeof(IClient))]
    [Export(typeof(IProcessMonitor))]
    [Export(typeof(GizmoClient))]
    [Export(typeof(IClinetCompositionService))]
    public sealed partial class GizmoClient : NetworkBase, IClient, IProcessMonitor, IClinetCompositionService, Gizmo.Client.IGizmoClient, Gizmo.Client.IImageService
    {
        /// <summary>
        /// Callback timeout for the process filter, in milliseconds.
        /// </summary>
        private const int PROCESS_FILTER_CALLBACK_TIMEOUT = 5_000; // 5 sec
        /// <summary>
        /// Callback timeout for the registry filter, in milliseconds.
        /// </summary>
        private const int REGISTRY_FILTER_CALLBACK_TIMEOUT = 5_000; // 5 sec
        /// <summary>
        /// Callback timeout for the file filter, in milliseconds.
        /// </summary>
        private const int FILE_FILTER_CALLBACK_TIMEOUT = 5_000; // 5 sec
        private const string COMPOSITION_FILE_NAME = "composition.json";
        /// <summary>
        /// Used as both the initial and the maximum count of _appImageGetLock, so at most six image
        /// requests hold the semaphore at once.
        /// </summary>
        private const int MAX_CONCURENT_IMAGE_REQUESTS = 6;
        private const int AUTO_DISCOVERY_PORT = 44967;
        /// <summary>
        /// Milliseconds.
        /// </summary>
        private const int WINDOW_POSTION_LOCK_WAIT_SPAN = 1000;
        /// <summary>
        /// Milliseconds.
        /// </summary>
        private const int WINDOW_SIZE_CHECK_SPAN = 3000;

        /// <summary>
        /// Passed unchanged to Process.Start when Stop relaunches the executable, so the new
        /// process gets the same arguments.
        /// </summary>
        private string _initialCommandLine = string.Empty;
        /// <summary>
        /// Created, configured and stopped outside StartAsync; Stop and Uninstall check it for null
        /// before use.
        /// </summary>
        private callback.CBFSFilter.Cbprocess _cbProcess;
        private callback.CBFSFilter.Cbregistry _cbRegistry;
        /// <summary>
        /// Created in StartAsync in silent mode; stopped with StopFilter(true) by both Stop and
        /// Uninstall.
        /// </summary>
        private callback.CBFSFilter.Cbfilter _cbFilter;
        private System.Threading.Timer _connectionTimeOutTimer;
        private string _fileVersionInfo = string.Empty;
        private readonly object _initializationOpLock = new object();
        private readonly ConcurrentDictionary<int, Gizmo.DAL.Entities.AppExe> _appExeGraphCache = new ();
        /// <summary>
        /// Initial and maximum count of one make this an async-capable mutex: only one caller can
        /// hold it at a time.
        /// </summary>
        private readonly SemaphoreSlim _executionContextLock = new (1, 1);
        private System.Threading.Timer _userIdleTimer;
        /// <summary>
        /// Thirty seconds of inactivity.
        /// </summary>
        private readonly TimeSpan _userIdleTime = TimeSpan.FromSeconds(30);
        private readonly object _shutdownTimerLock = new ();
        private readonly object _userIdleTimerLock = new ();
        private readonly Dictionary<int, bool> _userTimeNotifications = new();
        /// <summary>
        /// Serializer options that leave out properties whose value is null instead of writing them
        /// as null.
        /// </summary>
        private readonly JsonSerializerOptions _excludeNullableSerializationOptions = new ()
        {
            DefaultIgnoreCondition = System.Text.Json.Serialization.JsonIgnoreCondition.WhenWritingNull
        };
        /// <summary>
        /// Starts with all six slots free; each image fetch takes one slot and must release it.
        /// </summary>
        private readonly SemaphoreSlim _appImageGetLock = new (MAX_CONCURENT_IMAGE_REQUESTS, MAX_CONCURENT_IMAGE_REQUESTS);
        /// <summary>
        /// Hands out pooled memory streams so repeated image buffers reuse memory instead of
        /// allocating new large arrays.
        /// </summary>
        private readonly RecyclableMemoryStreamManager _memoryStreamManager = new ();
        private readonly object _userDisconnectTimerLock = new ();
        /// <summary>
        /// All three modifier flags combined with bitwise OR.
        /// </summary>
        private readonly System.Windows.Input.ModifierKeys _defaultModifiers = System.Windows.Input.ModifierKeys.Alt | System.Windows.Input.ModifierKeys.Control | System.Windows.Input.ModifierKeys.Shift;
        private readonly object _securityOpLock = new ();
        private readonly object _shellWindowPostionLock = new ();
        /// <summary>
        /// Non-generic completion source: it signals completion with no result value.
        /// </summary>
        private readonly TaskCompletionSource _shellSourceInitTask = new ();
        /// <summary>
        /// Sixty seconds.
        /// </summary>
        private readonly TimeSpan _webViewInitWaitTimeout = TimeSpan.FromSeconds(60);
        private readonly object _loginOpLock = new ();
        private readonly object _maintenanceOpLock = new ();
        private readonly object _gracePeriodOpLock = new ();
        private int _id;
        private bool _isInitialized;
        private bool _isOutOfOrder;
        private bool _isInMaintenance;
        private bool _isShuttingDown;
        private SharedLib.Plugins.PluginManager _pluginManager;
        private SharedLib.Configuration.ClientSettings _settings;
        private System.Windows.Forms.NotifyIcon _notifyIcon;
        private Gizmo.Client.UI.ViewModels.ClientSplashWindowModel _splashModel;
        private Gizmo.Client.UI.ViewModels.ManagerLoginViewModel _managerModel;
        private ReadOnlyCollection<SharedLib.Applications.IAppProfile> _applicationProfiles;
        private ReadOnlyCollection<SharedLib.Management.ISecurityProfile> _securityProfiles;
        private GroupConfiguration _groupConfiguration;
        private SharedLib.Applications.IAppProfile _currentAppProfile;
        private SharedLib.Management.ISecurityProfile _currentSecurityProfile;
        private readonly Microsoft.Extensions.Logging.ILogger<GizmoClient> _logger;
        private readonly IServiceProvider _serviceProvider;
        private readonly Gizmo.UI.Services.GlobalCancellationService _globalCancellationService;
        private readonly Gizmo.UI.Services.ILocalizationService _localizationService;
        private bool _isComposed;
        private int _unhandledUiExceptionsCount;
        /// <summary>
        /// Not created in the constructor; it stays null until something assigns it.
        /// </summary>
        private Dictionary<int, ExecutionContext> _executionContexts;
        /// <summary>
        /// Not created in the constructor; it stays null until something assigns it.
        /// </summary>
        private Dictionary<int, int> _markedDeployments;
        /// <summary>
        /// Not created in the constructor; it stays null until something assigns it.
        /// </summary>
        private Dictionary<int, int> _markedPersonalFiles;
        private System.Threading.Timer _shutdownTimer;
        private bool _isUserIdle;
        private ClientDispatcher _dispatcher;
        private bool _isConnecting;
        private bool _isConnected;
        private System.Threading.Timer _userDisconnectTimer;
        private CoreLib.Diagnostics.ProcessTrace _processTrace;
        private CoreLib.Hooking.MouseLowLevelHook _mouseHook;
        private CoreLib.Hooking.KeyboardHook _keyboardHook;
        private CoreLib.Hooking.WindowEventHook _windowEventHook;
        private CoreLib.Hooking.ShellHook _shellHook;
        private bool _isSecurityEnabled;
        private bool _traceUserProcesses;
        private bool _isInputLocked;
        private bool _taskManagerDisabled;
        private Dictionary<int, CoreLib.Diagnostics.ICoreProcess> _userProcesses;
        private List<SharedLib.IRestriction> _restrictions;
        /// <summary>
        /// Native window handle stored as a pointer-sized integer.
        /// </summary>
        private nint _shellWindowHandle;
        private System.Windows.Window _shellWindow;
        private Gizmo.Client.UI.NotificationsHost _notificationsHost;
        private bool _isShellWindowInBackground;
        private bool _webViewInitialized;
        private System.Threading.Timer _windowSizeTimer;
        private Gizmo.LoginState _loginState;
        private Gizmo.IUserProfile _currentUserProfile;

        /// <summary>
        /// The two GetRequiredService calls throw InvalidOperationException if either service is
        /// not registered, so construction fails before any event is hooked. Both static accessors
        /// are pointed at this object, so the most recently constructed client is the one they
        /// return.
        /// </summary>
        public GizmoClient(Microsoft.Extensions.Logging.ILogger<GizmoClient> logger, IServiceProvider serviceProvider)
        {
            _logger = logger;
            _serviceProvider = serviceProvider;
            _globalCancellationService = serviceProvider.GetRequiredService<Gizmo.UI.Services.GlobalCancellationService>();
            _localizationService = serviceProvider.GetRequiredService<Gizmo.UI.Services.ILocalizationService>();
            ClientInstance.Instance = this;
            Current = this;
            AppDomain.CurrentDomain.UnhandledException += OnAppDomainUnhandledException;
            AppDomain.CurrentDomain.AssemblyLoad += OnDebugAssemblyLoad;
            AppDomain.CurrentDomain.AssemblyLoad += OnAssemblyLoad;
            AppDomain.CurrentDomain.AssemblyResolve += OnAssemblyResolve;
            AppDomain.CurrentDomain.TypeResolve += OnTypeResolve;
            // Application resolves to System.Windows.Application.Current, so the WPF application
            // must already exist when the client is constructed, or this line throws.
            Application.DispatcherUnhandledException += OnDispatcherUnhandledException;
            SharedFunctions.CaptureRequest += OnScreenCaptureRequest;
            // SystemEvents events are static, so these subscriptions keep the client reachable for
            // as long as they stay attached.
            SystemEvents.SessionSwitch += OnSessionSwitch;
            SystemEvents.SessionEnded += OnSessionEnded;
            SystemEvents.DisplaySettingsChanged += OnDisplaySettingsChanged;
            SystemEvents.UserPreferenceChanged += OnUserPreferenceChanged;

            // The access list grants read-write access to the inherited Dispatcher and is
            // registered under the "*" share key. The factory is also given the same dispatcher.
            var accessList = new CyClone.Security.cyAccessList { Access = FileAccess.ReadWrite };
            accessList.Add(Dispatcher);
            CyClone.Core.HandleManager.SharesList.Add("*", accessList);
            CyClone.Core.DispatcherFactory.Dispatcher = Dispatcher;
        }

        /// <summary>
        /// Current client instance
        /// </summary>
        public static GizmoClient Current { get; internal set; }

        public static OperatingSystem OS => OPERATING_SYSTEM;

        public static Version OSVersion => OPERATING_SYSTEM.Version;

        /// <summary>
        /// Explicit interface members only forward to the class's own hook properties.
        /// </summary>
        IKeyboardHook IClient.KeyBoardHook => KeyBoardHook;

        IMouseLowLevelHook IClient.MouseHook => MouseHook;

        IShellHook IClient.ShellHook => ShellHook;

        /// <summary>
        /// Filled by composition through ImportMany; it stays null until the client has been
        /// composed.
        /// </summary>
        [ImportMany(typeof(IClientHookPlugin))]
        private IEnumerable<IClientHookPlugin> Hooks { get; set; }

        /// <summary>
        /// Resolved from the service provider on first access and then reused for every later
        /// access.
        /// </summary>
        private Gizmo.Client.UI.ViewModels.ClientSplashWindowModel SplashViewModel
        {
            get
            {
                if (_splashModel == null)
                    _splashModel = _serviceProvider.GetRequiredService<Gizmo.Client.UI.ViewModels.ClientSplashWindowModel>();

                return _splashModel;
            }
        }

        private Gizmo.Client.UI.ViewModels.ManagerLoginViewModel ManagerViewModel
        {
            get => _managerModel;
            set => _managerModel = value;
        }

        internal bool AllowConnecting { get; set; } = true;

        /// <summary>
        /// The old value is captured before SetProperty so RaiseIdChange receives both values. For
        /// example, setting 5 while the Id is 3 raises one change with (3, 5), and setting 5 again
        /// raises nothing.
        /// </summary>
        public int Id
        {
            get => _id;
            internal set
            {
                var old = _id;
                if (old != value)
                {
                    SetProperty(ref _id, value);
                    RaiseIdChange(old, value);
                }
            }
        }

        /// <summary>
        /// Only an actual change raises the out-of-order notification, and unlike IsInMaintenance
        /// the setter is public. StartAsync reads this field directly to decide whether to keep
        /// showing the out-of-order state.
        /// </summary>
        public bool IsOutOfOrder
        {
            get => _isOutOfOrder;
            set
            {
                if (_isOutOfOrder != value)
                {
                    SetProperty(ref _isOutOfOrder, value);
                    RaiseOutOfOrderChange(value);
                }
            }
        }
        /// <summary>
        /// Raises the maintenance-mode event only when the value really changes.
        /// </summary>
        public bool IsInMaintenance
        {
            get => _isInMaintenance;
            private set
            {
                if (_isInMaintenance != value)
                {
                    SetProperty(ref _isInMaintenance, value);
                    RaiseMaintenanceModeChange(value);
                }
            }
        }

        /// <summary>
        /// Created on first access and reused after that.
        /// </summary>
        public SharedLib.Plugins.PluginManager PluginManager => _pluginManager ?? (_pluginManager = new SharedLib.Plugins.PluginManager());

        /// <summary>
        /// Current client instance application object
        /// </summary>
        public static System.Windows.Application Application => System.Windows.Application.Current;

        /// <summary>
        /// Current instance settings
        /// </summary>
        public ClientSettings Settings
        {
            // Created lazily, and OnSettingsChanged is subscribed only at creation. As a result
            // the getter never returns null, and the handler is attached exactly once.
            get
            {
                if (_settings == null)
                {
                    _settings = new ClientSettings();
                    _settings.PropertyChanged += OnSettingsChanged;
                }
                return _settings;
            }
        }

        /// <summary>
        /// Currently applied application profile
        /// </summary>
        public SharedLib.Applications.IAppProfile CurrentAppProfile
        {
            get => _currentAppProfile;
            protected set => SetProperty(ref _currentAppProfile, value);
        }

        /// <summary>
        /// Currently applied security profile
        /// </summary>
        public SharedLib.Management.ISecurityProfile CurrentSecurityProfile
        {
            get => _currentSecurityProfile;
            protected set => SetProperty(ref _currentSecurityProfile, value);
        }

        public bool IsInitialized
        {
            get => _isInitialized;
            private set => SetProperty(ref _isInitialized, value);
        }

        public bool IsShuttingDown
        {
            get => _isShuttingDown;
            private set => SetProperty(ref _isShuttingDown, value);
        }

        public string InitialCommandLine
        {
            get => _initialCommandLine;
            private set => SetProperty(ref _initialCommandLine, value);
        }

        public System.Windows.Forms.NotifyIcon Icon
        {
            // Created on first access with its double-click handler attached. If the icon image
            // cannot be extracted, the tray icon still exists without an image.
            get
            {
                if (_notifyIcon == null)
                {
                    _notifyIcon = new ();
                    _notifyIcon.MouseDoubleClick += OnTrayIconEvent;
                    try
                    {
                        _notifyIcon.Icon = System.Drawing.Icon.ExtractAssociatedIcon(EntryPoint.PROCESS_FULL_FILE_NAME);
                    }
                    catch (ArgumentException) { } // because if you run the client from a location where you don't have any access to the app file it will throw
                }

                return _notifyIcon;
            }
        }

        /// <summary>
        /// Built once from the current process's main module and cached. Parts are in the order
        /// major, build, minor: for major 2, minor 1 and build 900 the result is "2.900.1".
        /// </summary>
        public string VersionInfo
        {
            get
            {
                if (string.IsNullOrWhiteSpace(_fileVersionInfo))
                {
                    var info = System.Diagnostics.Process.GetCurrentProcess().MainModule.FileVersionInfo;
                    _fileVersionInfo = $"{info.ProductMajorPart}.{info.ProductBuildPart}.{info.ProductMinorPart}";
                }
                return _fileVersionInfo;
            }
        }

        /// <summary>
        /// Gets or sets current client language
        /// </summary>
        public string Language
        {
            // Backed by the settings object; the setter raises a Language change notification
            // itself.
            get => Settings.Language;
            set
            {
                Settings.Language = value;
                RaisePropertyChanged(nameof(Language));
            }
        }

        /// <summary>
        /// Current client proccess Id
        /// </summary>
        public static int ClientProcessId => (int)EntryPoint.CURRENT_PROCESS_ID;

        /// <summary>
        /// Current list of application profiles
        /// </summary>
        public ReadOnlyCollection<SharedLib.Applications.IAppProfile> AppProfiles
        {
            // Never returns null: an empty read-only collection is created and cached the first
            // time it is read before any profiles are set.
            get
            {
                if (_applicationProfiles == null)
                    _applicationProfiles = new ReadOnlyCollection<SharedLib.Applications.IAppProfile>(new List<SharedLib.Applications.IAppProfile>());

                return _applicationProfiles;
            }
            private set => SetProperty(ref _applicationProfiles, value);
        }

        /// <summary>
        /// Current list of security profiles
        /// </summary>
        public ReadOnlyCollection<SharedLib.Management.ISecurityProfile> SecurityProfiles
        {
            // Never returns null: an empty read-only collection is created and cached the first
            // time it is read before any profiles are set.
            get
            {
                if (_securityProfiles == null)
                    _securityProfiles = new ReadOnlyCollection<ISecurityProfile>(new List<ISecurityProfile>());

                return _securityProfiles;
            }
            private set => SetProperty(ref _securityProfiles, value);
        }

        /// <summary>
        /// Current group configuration
        /// </summary>
        public GroupConfiguration GroupConfiguration
        {
            // Falls back to a default GroupConfiguration on first read. The setter always raises
            // the group-configuration event after SetProperty, whatever SetProperty did.
            get
            {
                if (_groupConfiguration is null)
                    _groupConfiguration = new GroupConfiguration();

                return _groupConfiguration;
            }
            private set
            {
                SetProperty(ref _groupConfiguration, value);
                RaiseGroupConfigurationChanged();
            }
        }

        private Microsoft.Extensions.Logging.ILogger Logger => _logger;

        /// <summary>
        /// Restarts current instance (with the same command line arguments that were passed upon first instance start)
        /// </summary>
        public void Restart() => Stop(restart: true);

        /// <summary>
        /// Stops the client
        /// </summary>
        public void Stop() => Stop(restart: false);

        /// <summary>
        /// Recursively removes the settings data directory when it is set and exists. Any exception
        /// is logged and not rethrown, so uninstall continues.
        /// </summary>
        private void TryClearCache()
        {
            var path = Settings?.DataPath;
            if (!string.IsNullOrWhiteSpace(path))
            {
                if (CyClone.Core.cyDirectory.Exists(path))
                {
                    try
                    {
                        CyClone.Core.cyDirectory.RemoveDirectory(path, true, 3, null);
                    }
                    catch (Exception ex)
                    {
                        Logger.LogError(ex, "Failed to clear client cache.");
                    }
                }
            }
        }

        /// <summary>
        /// The security profile is deactivated and Explorer windows are shown first; if no Explorer
        /// shell is running, the default one is started. A full uninstall then clears the cache and
        /// stops each filter in its own try block, so one failure does not skip the rest, before
        /// the entry point uninstalls and the registry settings are deleted. Stop runs in both
        /// modes.
        /// </summary>
        internal void Uninstall(bool deactivateOnly = false)
        {
            DeactivateSecurityProfile(false, true);
            GizmoShell.Shell.TryShowExplorerWindows(true);
            if (!GizmoShell.Shell.IsExplorerShellRunning)
                GizmoShell.Shell.StartDefault();

            if (!deactivateOnly)
            {
                TryClearCache();
                try
                {
                    _cbFilter?.StopFilter(true);
                }
                catch (Exception ex)
                {
                    Logger.LogError(ex, "Failed to stop file filter during client uninstall.");
                }
                try
                {
                    _cbProcess?.StopFilter();
                }
                catch (Exception ex)
                {
                    Logger.LogError(ex, "Failed to stop process filter during client uninstall.");
                }
                try
                {
                    _cbRegistry?.StopFilter();
                }
                catch (Exception ex)
                {
                    Logger.LogError(ex, "Failed to stop registry filter during client uninstall.");
                }
                EntryPoint.Uninstall();
                ClientSettings.TryDeleteRegistrySettings();
            }

            Stop();
        }

        /// <summary>
        /// IsShuttingDown makes the shutdown steps run only once. A repeated call returns from the
        /// try block, and the finally block still runs, so Application.Shutdown is issued again.
        /// Each step catches and logs its own errors, so a failure in one does not prevent the
        /// next.
        /// </summary>
        public void Stop(bool restart = false, bool crashed = false, CoreLib.ProcessExitCode? overridExitCode = null)
        {
            try
            {
                if (IsShuttingDown)
                    return;

                IsShuttingDown = true;
                RaiseShutdown(restart, crashed);
                RestoreMappingsAndSpecialFolders();
                RestoreProcessFilter();
                RestoreFileFilter();
                RestoreRegistryFilter();
                RestoreSecurityFeatures();
                ApplyExitRequirements(restart);
                DeinitializeNetworking();
                RestartIfAllowed(restart);
            }
            catch (Exception ex)
            {
                Logger.LogCritical(ex, "Client shutdwon procedure error.");
            }
            finally
            {
                // Runs on the WPF dispatcher thread. A given override exit code always wins;
                // otherwise crashed selects Crash, then restart picks Restart or Shutdown. For
                // example, Stop(restart: true, crashed: true) exits with Crash.
                Application.Dispatcher.Invoke(() =>
                {
                    if (!overridExitCode.HasValue)
                    {
                        // If restart is requested, use that, otherwise shutdown as we didn't crash
                        if (!crashed)
                        {
                            Application.Shutdown(restart ? (int)CoreLib.ProcessExitCode.Restart : (int)CoreLib.ProcessExitCode.Shutdown);
                            return;
                        }
                        Application.Shutdown((int)CoreLib.ProcessExitCode.Crash);
                        return;
                    }
                    Application.Shutdown((int)overridExitCode.Value);
                });
            }


            // Each subscriber is called separately from the invocation list, so one throwing
            // handler is logged and the rest still run.
            void RaiseShutdown(bool restart, bool crashed)
            {
                var handlers = ShutDown;
                if (handlers is null)
                    return;

                var args = new ShutDownEventArgs(restart, crashed);
                foreach (EventHandler<ShutDownEventArgs> handler in handlers.GetInvocationList())
                {
                    try { handler(this, args); }
                    catch (Exception ex)
                    {
                        Logger.LogError(ex, "Error in client shutdown event handler.");
                    }
                }
            }

            // Mappings and special folder paths have separate try blocks, so a failure clearing
            // mappings still lets the folder paths be restored.
            void RestoreMappingsAndSpecialFolders()
            {
                try
                {
                    CyClone.Core.MappingManager.Clear();
                }
                catch (Exception ex)
                {
                    Logger.LogCritical(ex, "Error processing mappings.");
                }
                try
                {
                    RestoreSpecailFoldersPaths();
                }
                catch (Exception ex)
                {
                    Logger.LogCritical(ex, "Special folder restoration failed.");
                }
            }

            // Event handlers are detached before StopFilter, so no process creation or termination
            // callback reaches the client after this point.
            void RestoreProcessFilter()
            {
                try
                {
                    if (_cbProcess is not null)
                    {
                        _cbProcess.OnProcessCreation -= ProcessCreationEvent;
                        _cbProcess.OnProcessTermination -= OnProcessTermination;
                        _cbProcess.StopFilter();
                    }
                }
                catch (Exception ex)
                {
                    Logger.LogCritical(ex, "Process filter de-initialization failed.");
                }
            }

            void RestoreFileFilter()
            {
                try
                {
                    if (_cbFilter is not null)
                    {
                        _cbFilter.StopFilter(true);
                    }
                }
                catch (Exception ex)
                {
                    Logger.LogCritical(ex, "File filter de-initialization failed.");
                }
            }

            // The open-key handler is detached before the registry filter is stopped.
            void RestoreRegistryFilter()
            {
                try
                {
                    if (_cbRegistry is not null)
                    {
                        _cbRegistry.OnBeforeOpenKey -= RegistryOnBeforeOpenKey;
                        _cbRegistry.StopFilter();
                    }
                }
                catch (Exception ex)
                {
                    Logger.LogCritical(ex, "Registry filter de-initialization failed.");
                }
            }

            void RestoreSecurityFeatures()
            {
                try
                {
                    OnSecurityDeinitialize();
                }
                catch (Exception ex)
                {
                    Logger.LogCritical(ex, "Security de-initialization failed.");
                }
            }

            // Hides the tray icon, restores the shell window, and shows Explorer windows when
            // Explorer is running. AllowConnecting is then set to false so no new connection
            // attempt starts during shutdown.
            void ApplyExitRequirements(bool restart)
            {
                if (Icon.Visible)
                    SetIconVisible(false);
                OnShellWindowClose(); // Make sure that is restored
                try
                {
                    if (GizmoShell.Shell.IsExplorerShellRunning)
                        _ = GizmoShell.Shell.TryShowExplorerWindows(true);
                }
                catch (Exception ex)
                {
                    Logger.LogError(ex, "Error restoring explorer windows.");
                }
                AllowConnecting = false;
            }

            void DeinitializeNetworking() => base.Deinitialize();

            // Relaunching from here happens only when the client service is disabled, and it
            // starts the same executable with the original command line.
            void RestartIfAllowed(bool restart)
            {
                if (restart && !EntryPoint.ENABLE_CLIENT_SERVICE)
                    _ = System.Diagnostics.Process.Start(EntryPoint.PROCESS_FULL_FILE_NAME, InitialCommandLine);
            }
        }

        /// <summary>
        /// Starts the client
        /// </summary>
        internal async Task StartAsync(string[] args)
        {
            // Length of each ProcessInvokeQueue slice used by every pumping loop in this method.
            var timeout = TimeSpan.FromMilliseconds(300);
            System.Threading.Timer? timeoutTimer = null;
            var logoutConfirmed = false;

            // Both connect outcomes wait for the splash's continue task and then dispose the
            // fallback timer, so the 60-second close no longer fires.
            async Task OnTryConnectSuccessfulInitSplash(object? sender, ConnectEventArgs e)
            {
                await SplashViewModel.ContinueTask;
                timeoutTimer.Dispose();
            }

            async Task OnTryConnectFailedInitSplash(object sender, ConnectEventArgs e)
            {
                await SplashViewModel.ContinueTask;
                timeoutTimer.Dispose();
            }

            try
            {
                // Uninstall and unlock runs do not show the splash at start; the comparison
                // ignores case.
                if (!System.Linq.Enumerable.Contains(args, ApplicationCommandLineArguments.UNINST, StringComparer.OrdinalIgnoreCase)
                    && !System.Linq.Enumerable.Contains(args, ApplicationCommandLineArguments.UNLOCK, StringComparer.OrdinalIgnoreCase))
                {
                    SplashViewModel.Show();
                }

                // Subscribed under _loginOpLock and removed under the same lock in the outer
                // finally.
                lock (_loginOpLock)
                {
                    ConnectSuccessful += OnTryConnectSuccessfulInitSplash;
                    ConnectFailed += OnTryConnectFailedInitSplash;
                }
                // Fallback: if no connect outcome arrives within 60 seconds the splash is closed
                // anyway. The infinite period makes the timer fire only once.
                timeoutTimer = new(state =>
                {
                    SplashViewModel.Close();
                }, null, TimeSpan.FromSeconds(60), Timeout.InfiniteTimeSpan);

                // The file filter starts silently with reparse processing and monitoring enabled.
                _cbFilter = new callback.CBFSFilter.Cbfilter();
                _cbFilter.FilteringOptions = callback.CBFSFilter.CbfilterFilteringOptions.foSilent;
                _cbFilter.SilentStarting = true;
                _cbFilter.UseReparseProcessing = true;
                _cbFilter.StartMonitoring = true;

                // The registry filter is created in monitor-only mode.
                _cbRegistry = new callback.CBFSFilter.Cbregistry
                {
                    FilteringOptions = callback.CBFSFilter.CbregistryFilteringOptions.foMonitorOnly
                };

                // Both subscriptions are removed in the outer finally whatever way this method
                // exits.
                NetworkChange.NetworkAddressChanged += OnNetworkAddressChanged;
                Application.SessionEnding += OnSessionEnding;
                try
                {
                    // A non-empty error message is turned into an ApplicationException. No catch
                    // handles it here, so it passes through both finally blocks and reaches the
                    // caller.
                    var errorMessage = InitializeRestrictions();
                    if (!string.IsNullOrWhiteSpace(errorMessage))
                        throw new ApplicationException(errorMessage);
                    Logger.LogDebug("All restrictions initialized.");

                    errorMessage = await InitializeNetworking(args);
                    if (!string.IsNullOrWhiteSpace(errorMessage))
                        throw new ApplicationException(errorMessage);
                    Logger.LogDebug("Network initialized.");
                    // A connection attempt starts only if one is neither in progress nor
                    // established.
                    if (!IsConnecting && !IsConnected)
                        TryConnect(true);

                    await ProceedInitializationChecks();
                    // Returning still runs the inner finally, so the closing sequence also follows
                    // a normal completion of the checks.
                    return;
                }
                finally
                {
                    // Whatever the outcome, the splash and tray icon are shown and the shell
                    // window is restored. The client then closes unless the client service is
                    // enabled and the connection uses a named pipe.
                    SplashViewModel.Show();
                    SetIconVisible(true);
                    OnShellWindowClose();
                    if (!EntryPoint.ENABLE_CLIENT_SERVICE || !IsNamedPipeConnection)
                        await ProceedClientClose();
                }

                // The first branch runs for named-pipe connections, or when the LOGIN argument is
                // absent.
                async Task ProceedInitializationChecks()
                {
                    var checkDone = false;
                    if (IsNamedPipeConnection || !System.Linq.Enumerable.Contains(args, ApplicationCommandLineArguments.LOGIN, StringComparer.OrdinalIgnoreCase))
                    {
                        if (Settings.UnlockLogOffOnStart)
                        {
                            // An unlock older than 12 hours, or one with no recorded time, clears
                            // both flags and confirms logout. For example, an unlock 13 hours ago
                            // confirms logout, and one 2 hours ago leaves the flags as they are.
                            var lastUnlockTime = Settings.UnlockTime;
                            if (!lastUnlockTime.HasValue || (DateTime.Now - lastUnlockTime.Value).TotalHours >= 12)
                            {
                                Settings.UnlockLogOffOnStart = false;
                                Settings.UnlockTime = null;
                                logoutConfirmed = true;
                            }
                        }
                        // Keeps pumping the invoke queue in 300 ms slices while the client is out
                        // of order.
                        do Dispatcher.ProcessInvokeQueue(timeout);
                        while (!checkDone && CheckIsOutOfOrder());
                        // A group policy of logging out on start without a confirmed logout clears
                        // the unlock flags and restarts the client. Otherwise, process tracing
                        // starts.
                        if (GroupConfiguration.LogOutOnStart && !logoutConfirmed)
                        {
                            Settings.UnlockLogOffOnStart = false;
                            Settings.UnlockTime = null;
                            Restart();
                        }
                        else
                        {
                            InitProcessTrace();
                        }
                        return;
                    }
                    if (Id <= 0)
                    {
                        // With no valid host number, the client only keeps pumping the invoke
                        // queue.
                        do Dispatcher.ProcessInvokeQueue(timeout);
                        while (!checkDone);
                        return;
                    }
                    var splashExec = true;
                    do
                    {
                        // The login menu is shown only when the splash is already in the Login
                        // state.
                        if (SplashViewModel.State == Gizmo.Client.UI.ViewModels.ClientState.Login)
                        {
                            SplashViewModel.ShowLoginMenu();
                        }
                        do
                        {
                            SplashViewModel.Show();
                            do Dispatcher.ProcessInvokeQueue(timeout);
                            while (splashExec && !checkDone);
                            if (splashExec)
                            {
                                if (SplashViewModel.State != Gizmo.Client.UI.ViewModels.ClientState.Login)
                                    continue;

                                splashExec = false;
                            }
                            break;
                        }
                        while (splashExec);
                        // When the client is out of order, the splash is switched to the
                        // out-of-order state before the loop repeats.
                        if (checkDone || !CheckIsOutOfOrder())
                            continue;

                        SplashViewModel.ShowWithState(Gizmo.Client.UI.ViewModels.ClientState.OutOfOrder);
                    }
                    while (!checkDone);
                }

                // A confirmed logout locks the session with the urgent end-session option;
                // otherwise the client is uninitialized. Either way, the queue is then pumped
                // until no connection attempt is in progress.
                async Task ProceedClientClose()
                {
                    if (logoutConfirmed)
                    {
                        OnSessionLock(EntryPoint.LockScreenEndSessionUrgent);
                    }
                    else
                    {
                        Uninitialize();
                    }

                    do
                        Dispatcher.ProcessInvokeQueue(timeout);
                    while (IsConnecting);
                }

                // Reads the backing field directly, without going through the property.
                bool CheckIsOutOfOrder() => _isOutOfOrder;
            }
            finally
            {
                // Detached under the same lock used when attaching, after the inner finally has
                // already run.
                lock (_loginOpLock)
                {
                    ConnectSuccessful -= OnTryConnectSuccessfulInitSplash;
                    ConnectFailed -= OnTryConnectFailedInitSplash;
                }
                NetworkChange.NetworkAddressChanged -= OnNetworkAddressChanged;
                Application.SessionEnding -= OnSessionEnding;
            }
        }

        /// <summary>
        /// Sets the current client settings
        /// </summary>
        public void SetSettings(ClientSettings settings, bool saveSettings)
        {
            // Null throws before anything changes. The Id follows the settings number, which
            // raises an id change only if it differs. The host number, name, group name and group
            // id are published as process environment variables, with null values written as empty
            // strings; for example, number 12 sets HOST_NUMBER to "12".
            if (settings == null)
                throw new ArgumentNullException(nameof(settings), "Settings value may not be null");

            Settings.Initialize(settings, true);
            Id = Settings.Number;
            Environment.SetEnvironmentVariable("HOST_NUMBER", Settings.Number.ToString());
            Environment.SetEnvironmentVariable("HOST_NAME", Settings.Name ?? string.Empty);
            Environment.SetEnvironmentVariable("CUR_HOST_GROUP_NAME", Settings.HostGroupName ?? string.Empty);
            Environment.SetEnvironmentVariable("CUR_HOST_GROUP_ID", Settings.HostGroupId.HasValue ? Settings.HostGroupId.Value.ToString() : string.Empty);
            if (saveSettings)
            {
                // Saving always writes Settings.gcf in the cache path, replacing any earlier file
                // path.
                Settings.FilePath = Path.Combine(Settings.CachePath, "Settings.gcf");
                Settings.SaveSettings();
            }
        }

        public void SetSettingsValue(string name, string value)
        {
            // Both overloads pass false as the third argument to Settings.Set.
            Settings.Set(name, value, false);
        }

        public void SetSettingsValue(string name, object value)
        {
            Settings.Set(name, value, false);
        }

        public T GetSettingsValue<T>(string name)
        {
            return Settings.Get<T>(name);
        }

        /// <summary>
        /// Sets the system power state
        /// </summary>
        /// <param name="state">The type of action to perform</param>
        /// <param name="force">If TRUE, the function forces the specified state based on <paramref name="state"/> immediately. If FALSE, the request is sent to all applications and drivers, requesting that they approve the operation. Those that do not approve might prevent the computer from entering the requested state.</param>
        /// <returns>TRUE respectively SetSuspensStateEx return value or the command has been giveen respectivelly if success, otherwise return false</returns>
        public bool SetPowerState(CoreLib.PowerStates state, bool force = true)
        {
            // Invoke shutdown tasks in case user decided to use any of Windows' native options
            ProcessTasks(SharedLib.ActivationType.Shutdown);
            // Only Hibernate, Shutdown, Reboot and LogOff set this result and go on to Stop with
            // the power-state exit code. Standby returns the suspend result directly, and the
            // client keeps running. Any other value returns false without stopping.
            var result = false;
            switch (state)
            {
                case CoreLib.PowerStates.Hibernate:
                    result = System.Windows.Forms.Application.SetSuspendState(System.Windows.Forms.PowerState.Hibernate, force, false);
                    break;
                case CoreLib.PowerStates.Standby:
                    return System.Windows.Forms.Application.SetSuspendState(System.Windows.Forms.PowerState.Suspend, force, false);
                case CoreLib.PowerStates.Shutdown:
                    result = CoreLib.Tools.PowerTool.Shutdown(force);
                    break;
                case CoreLib.PowerStates.Reboot:
                    result = CoreLib.Tools.PowerTool.Reboot(force);
                    break;
                case CoreLib.PowerStates.LogOff:
                    result = CoreLib.Tools.PowerTool.LogOff(force);
                    break;
            }
            if (result)
            {
                Stop(overridExitCode: CoreLib.ProcessExitCode.ClientPowerSate);
            }
            return result;
        }

        /// <summary>
        /// Applies visibility on the UI thread, either directly or through Invoke. It returns false
        /// only when an exception is logged; with no application dispatcher nothing changes and
        /// true is returned.
        /// </summary>
        private bool SetIconVisible(bool isVisible)
        {
            try
            {
                var dispatcher = Application?.Dispatcher;
                if (dispatcher != null)
                {
                    Action<bool> setVisible = show => Icon.Visible = show;
                    if (dispatcher.CheckAccess())
                        setVisible(isVisible);
                    else
                        dispatcher.Invoke(setVisible, isVisible);
                }
            }
            catch (Exception ex)
            {
                Logger.LogError(ex, "Error setting icon visibility to {visibility}", isVisible);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Settings is never null because of its lazy getter. On user logout, tasks activated at
        /// login are terminated first, and then the tasks for the given activation type run. Each
        /// task's failure is logged without stopping the others.
        /// </summary>
        private void ProcessTasks(SharedLib.ActivationType activationType)
        {
            var tasks = Settings?.Tasks.OfType<SharedLib.Tasks.Task>();
            if (tasks == null)
                return;

            if (activationType == SharedLib.ActivationType.UserLogout)
            {
                foreach (var task in tasks.Where(t => t.ActivationType == SharedLib.ActivationType.UserLogin))
                {
                    try
                    {
                        task.Terminate();
                    }
                    catch (Exception ex)
                    {
                        // In the format string, {1} receives the task name and {0} the activation
                        // type.
                        LogAddError(string.Format("Task {1} termination failed. Activation event {0}", activationType, task.TaskName), ex, LogCategories.Task);
                    }
                }
            }

            foreach (var task in tasks.Where(t => t.ActivationType == activationType))
            {
                try
                {
                    task.Execute();
                }
                catch (Exception ex)
                {
                    LogAddError(string.Format("Task {1} execution failed. Activation event {0}", activationType, task.TaskName), ex, LogCategories.Task);
                }
            }
        }

        /// <summary>
        /// Reloads the group configuration and then re-selects the app and security profiles
        /// against it. A lost connection is ignored silently, and other errors are logged.
        /// </summary>
        internal void OnResetGroupConfiguration()
        {
            try
            {
                GroupConfiguration = GetGroupConfiguration();
                OnAppProfilesChanged(false);
                OnSecurityProfilesChanged(false);
            }
            catch (SharedLib.Dispatcher.Exceptions.ConnectionLostException)
            {
            }
            catch (Exception ex)
            {
                LogAddError("OnResetGroupConfiguration", ex, LogCategories.Generic);
            }
        }

        /// <summary>
        /// ReadOnlyCollection wraps the given list rather than copying it, so later changes to that
        /// list show through AppProfiles.
        /// </summary>
        internal void SetAppProfiles(List<SharedLib.Applications.IAppProfile> profiles, bool initial)
        {
            if (profiles == null)
                throw new ArgumentNullException(nameof(profiles));

            AppProfiles = new ReadOnlyCollection<SharedLib.Applications.IAppProfile>(profiles);
            OnAppProfilesChanged(initial);
        }

        /// <summary>
        /// ReadOnlyCollection wraps the given list rather than copying it, so later changes to that
        /// list show through SecurityProfiles.
        /// </summary>
        internal void SetSecurityProfiles(List<SharedLib.Management.ISecurityProfile> profiles, bool initial)
        {
            if (profiles == null)
                throw new ArgumentNullException(nameof(profiles));

            SecurityProfiles = new ReadOnlyCollection<SharedLib.Management.ISecurityProfile>(profiles);
            OnSecurityProfilesChanged(initial);
        }

        private void OnAppProfilesChanged(bool initial = false)
        {
            // SingleOrDefault yields null when no profile matches the group's app profile id, and
            // it throws when two profiles share that id. With no match, CUR_APP_PROFILE is set to
            // an empty string.
            CurrentAppProfile = AppProfiles.Where(profile => profile.Id == GroupConfiguration.AppProfile).SingleOrDefault();
            Environment.SetEnvironmentVariable("CUR_APP_PROFILE", CurrentAppProfile?.Name ?? string.Empty);
            RaiseAppPoriflesChange(initial);
        }
    }
}
