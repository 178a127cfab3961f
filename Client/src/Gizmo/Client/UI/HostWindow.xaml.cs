/*
 * Hosts a Blazor UI in a WPF window by building a BlazorWebView, waiting until both the view's own
 * start-up and the WebView2 core initialization finish, retrying failed attempts, and then making
 * the view the window's content. The window's Loaded event starts InitIfRequiredAsync. Each
 * attempt's view Loaded handler sets creation properties and hooks core initialization. Two
 * TaskCompletionSources, replaced on every attempt, carry the outcome back to the retry loop.
 * Success completes _hostInitCompleteTask for callers of WaitForWebViewInit and stores the
 * WebView2 environment, which other threads can query for browser process ids through the
 * dispatcher.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Interop;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Components.WebView;
using Microsoft.AspNetCore.Components.WebView.Wpf;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.Web.WebView2.Core;
using Gizmo.Client.UI.Services;
using Gizmo.UI;
using Gizmo;

namespace Gizmo.Client.UI;

/// <summary>
/// Interaction logic for HostWindow.xaml
/// </summary>
public partial class HostWindow : Window, IHostWindow
{
    /// <summary>
    /// Milliseconds to wait after the matched COM error, before checking the shell and retrying.
    /// </summary>
    private const int EXPLORER_INIT_WAIT_TIME = 1000;

    /// <summary>
    /// Per-user WebView2 data folder under local application data, set as UserDataFolder before
    /// each core view is created.
    /// </summary>
    public static readonly string WebViewUserDataPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "GizmoClient.WebView2");

    private readonly DesktopUICompositionService _componentDiscoveryService;
    private readonly IServiceProvider _serviceProvider;
    private readonly ILogger<HostWindow> _logger;
    private readonly IGizmoClient _gizmoClient;

    /// <summary>
    /// Completed or faulted by the CoreWebView2InitializationCompleted handler; recreated each
    /// attempt so an earlier attempt's result does not carry over.
    /// </summary>
    private TaskCompletionSource _coreWebViewInitTask = new();
    /// <summary>
    /// Completed when EnsureCoreWebView2Async returns, faulted when it throws or the view has no
    /// WebView; also recreated each attempt.
    /// </summary>
    private TaskCompletionSource _blazorWebViewInitTask = new();
    /// <summary>
    /// Created once and completed only on success; _isInitialized keeps a second success from
    /// setting it again.
    /// </summary>
    private readonly TaskCompletionSource _hostInitCompleteTask = new();

    private bool _isInitialized;

    private BlazorWebView? _blazorWebView;
    /// <summary>
    /// Set only on core initialization success and cleared at the start of each view Loaded
    /// handler; while null, the process queries report nothing.
    /// </summary>
    private CoreWebView2Environment? _coreWebViewEnvironment;

    /// <summary>
    /// Zero until SourceInitialized has run.
    /// </summary>
    private nint _hostWindowHandle;

    public HostWindow(IGizmoClient gizmoClient, DesktopUICompositionService componentDiscoveryService, IServiceProvider serviceProvider, ILogger<HostWindow> logger)
    {
        InitializeComponent();

        _gizmoClient = gizmoClient;
        _componentDiscoveryService = componentDiscoveryService;
        _serviceProvider = serviceProvider;
        _logger = logger;

        Loaded += OnHostWindowLoaded;
        SourceInitialized += OnHostWindowSourceInitialized;
    }

    public nint Handle
    {
        get => _hostWindowHandle;
    }

    /// <summary>
    /// Blocks the calling thread for at most timeSpan; true only if initialization has succeeded by
    /// then, false on timeout or when every attempt failed.
    /// </summary>
    public bool WaitForWebViewInit(TimeSpan timeSpan)
    {
        return _hostInitCompleteTask.Task.Wait(timeSpan);
    }

    /// <summary>
    /// GetProcessInfos runs on the dispatcher thread; any exception is logged and reported as
    /// false.
    /// </summary>
    public bool IsWebViewProcessId(int processId)
    {
        try
        {
            if (_coreWebViewEnvironment is null)
            {
                return false;
            }

            return Dispatcher.Invoke(() => _coreWebViewEnvironment.GetProcessInfos().Any(info => info.ProcessId == processId));
        }
        catch (Exception e)
        {
            _logger.LogCritical(e, "Failed to determine if process id belongs to web view process.");
        }

        return false;
    }

    /// <summary>
    /// The ids are copied into a list inside the dispatcher call, so enumeration happens on the UI
    /// thread.
    /// </summary>
    public IEnumerable<int> GetWebViewProcessIds()
    {
        if (_coreWebViewEnvironment is null)
        {
            return Enumerable.Empty<int>();
        }

        // Read again on the dispatcher thread, where a retry may have cleared it meanwhile.
        return Dispatcher.Invoke(() => _coreWebViewEnvironment?.GetProcessInfos().Select(info => info.ProcessId).ToList()) ?? Enumerable.Empty<int>();
    }

    #region Private methods

    private async void OnHostWindowLoaded(object sender, RoutedEventArgs e)
    {
        await InitIfRequiredAsync();
    }

    private void OnHostWindowSourceInitialized(object? sender, EventArgs e)
    {
        try
        {
            // The native handle exists from SourceInitialized onward, so Handle is zero before
            // this runs.
            _hostWindowHandle = new WindowInteropHelper(this).Handle;
        }
        catch (Exception ex)
        {
            _logger.LogCritical(ex, "Could not determine host window handle.");
        }
    }

    /// <summary>
    /// Exits without retrying when already initialized, when the window is not loaded, or when the
    /// composition service is not ready. Otherwise it makes up to 61 attempts before giving up.
    /// </summary>
    private async Task InitIfRequiredAsync()
    {
        if (_isInitialized || !IsLoaded)
        {
            return;
        }

        if (!_componentDiscoveryService.IsInitialized)
        {
            return;
        }

        _logger.LogTrace("Initializing UI host window.");

        string contentRoot = _componentDiscoveryService.BasePath;
        string hostPagePath = Path.Combine(contentRoot, "wwwroot", "index.html");
        // May be null. The root component is added with whatever type the service reports.
        Type? rootComponentType = _componentDiscoveryService.RootComponentType;

        int retryCount = 0;
        bool initSuccess = false;

        // retryCount starts at 0 and is checked before increment, so attempts 1 through 61 run. A
        // first-try success logs 1.
        while (retryCount <= 60)
        {
            _logger.LogTrace("Trying to start web view, attempt {retryCount}.", retryCount);
            retryCount++;

            _blazorWebViewInitTask = new();
            _coreWebViewInitTask = new();

            _blazorWebView = new BlazorWebView
            {
                Services = _serviceProvider
            };

            _blazorWebView.RootComponents.Add(new RootComponent
            {
                ComponentType = rootComponentType,
                Selector = "#app"
            });

            // HeadOutlet after the head element lets components write page head content.
            _blazorWebView.RootComponents.Add(new RootComponent
            {
                ComponentType = typeof(HeadOutlet),
                Selector = "head::after"
            });

            _blazorWebView.BlazorWebViewInitializing = (s, e) =>
            {
                // Environment options only take effect if set here, before the environment is
                // created.
                e.EnvironmentOptions = new CoreWebView2EnvironmentOptions(additionalBrowserArguments: "--do-not-de-elevate");
            };

            _blazorWebView.Loaded += OnBlazorWebViewLoaded;

            // Placing the view in the _TEMP container adds it to the loaded visual tree, which
            // raises its Loaded event and starts OnBlazorWebViewLoaded.
            _TEMP.Content = _blazorWebView;
            _blazorWebView.HostPage = hostPagePath;

            try
            {
                // Both must complete. A faulted task rethrows its exception here, and the catch
                // clauses below sort it.
                await _blazorWebViewInitTask.Task;
                await _coreWebViewInitTask.Task;

                initSuccess = true;
                break;
            }
            catch (COMException ex) when (ex.ErrorCode == -2147023728)
            {
                // For this COM error code, the loop waits, runs EnsureShellIsRunning on a worker
                // thread, and then makes a new attempt.
                await Task.Delay(EXPLORER_INIT_WAIT_TIME);
                await Task.Run(() => EnsureShellIsRunning(out _));
            }
            catch (ArgumentException)
            {
            }
            catch (Exception ex)
            {
                // Any other failure ends the loop with initSuccess false.
                _logger.LogCritical(ex, "Shell window failed to initialize.");
                break;
            }
            finally
            {
                // Runs on success too, so the handler fires only for the attempt it was added for.
                _blazorWebView.Loaded -= OnBlazorWebViewLoaded;
            }


            if (!initSuccess)
            {
                try
                {
                    // Disposal errors are only logged, so the loop goes on to the next attempt.
                    await _blazorWebView.DisposeAsync();
                }
                catch (Exception ex)
                {
                    _logger.LogError(ex, "Failed to dispose failed BlazorWebView.");
                }
            }
        }

        // Runs after success and after failure alike; only a web view that started becomes the
        // window's content and signals completion, a failed one was disposed.
        try
        {
            if (!initSuccess)
            {
                _logger.LogError("Web view initialization failed after {tries}", retryCount);
            }
            else
            {
                _logger.LogInformation("Web view initialization succeeded after {tries}", retryCount);
            }

            // Detaches the view from _TEMP. A WPF element can have only one logical parent, so
            // this must happen before the view becomes Content.
            _TEMP.Content = null;

            if (initSuccess)
            {
                Content = _blazorWebView;
                _isInitialized = true;

                // Releases callers blocked in WaitForWebViewInit.
                _hostInitCompleteTask.SetResult();
            }
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Failed to set BlazorWebView as shell window content.");
        }
    }

    private async void OnBlazorWebViewLoaded(object sender, RoutedEventArgs e)
    {
        if (sender is not BlazorWebView blazorWebView)
        {
            return;
        }
        // Clears any environment left from a previous attempt, so it is not reported while this
        // one initializes.
        _coreWebViewEnvironment = null;

        if (blazorWebView.WebView is null)
        {
            _logger.LogError("Web view is null on Blazor web view loaded event.");
            // The loop's ArgumentException catch handles this and starts a new attempt.
            _blazorWebViewInitTask.SetException(new ArgumentException("Web view was not created."));
            return;
        }

        // Creation properties apply only when set before the core web view is created.
        blazorWebView.WebView.CreationProperties = new Microsoft.Web.WebView2.Wpf.CoreWebView2CreationProperties
        {
            IsInPrivateModeEnabled = true,
            UserDataFolder = WebViewUserDataPath
        };

        // Applies settings and virtual host mappings and completes _coreWebViewInitTask, releasing
        // the loop's second await.
        blazorWebView.WebView.CoreWebView2InitializationCompleted += (object webViewSender, CoreWebView2InitializationCompletedEventArgs args) =>
        {
            if (webViewSender is not Microsoft.Web.WebView2.Wpf.WebView2 webView)
            {
                return;
            }

            webView.CoreWebView2InitializationCompleted -= (s, v) => { };

            _logger.LogTrace("Core web view initialized with success {success}.", args.IsSuccess);
            if (args.IsSuccess)
            {
                // Stored for IsWebViewProcessId and GetWebViewProcessIds.
                _coreWebViewEnvironment = webView.CoreWebView2.Environment;
                webView.CoreWebView2.ProcessFailed += OnCoreWebViewProcessFailed;
                webView.DefaultBackgroundColor = System.Drawing.Color.Black;

                webView.CoreWebView2.Settings.AreBrowserAcceleratorKeysEnabled = false;
                webView.CoreWebView2.Settings.AreDefaultContextMenusEnabled = false;
                webView.CoreWebView2.Settings.IsZoomControlEnabled = false;
                webView.CoreWebView2.Settings.IsBuiltInErrorPageEnabled = false;
                webView.CoreWebView2.Settings.IsPasswordAutosaveEnabled = false;
                webView.CoreWebView2.Settings.IsGeneralAutofillEnabled = false;
                webView.CoreWebView2.Settings.IsStatusBarEnabled = false;
                webView.CoreWebView2.Settings.IsPinchZoomEnabled = false;
                webView.CoreWebView2.Settings.IsSwipeNavigationEnabled = false;

                string cachePath = _gizmoClient.CachePathGet();
                if (!String.IsNullOrEmpty(cachePath) && Directory.Exists(cachePath))
                {
                    // Content under the "cache" host name maps to the client cache folder, only
                    // when that folder exists.
                    webView.CoreWebView2.SetVirtualHostNameToFolderMapping("cache", cachePath, CoreWebView2HostResourceAccessKind.Allow);
                }

                // The "static" host maps to the skin's static subfolder only when both folders
                // exist. A missing skin folder is logged; a missing static subfolder is skipped
                // without logging.
                string skinPath = _gizmoClient.GetCurrentSkinPath();
                if (!String.IsNullOrEmpty(skinPath))
                {
                    if (Directory.Exists(skinPath))
                    {
                        string staticContentPath = Path.Combine(skinPath, "static");
                        if (Directory.Exists(staticContentPath))
                        {
                            webView.CoreWebView2.SetVirtualHostNameToFolderMapping("static", staticContentPath, CoreWebView2HostResourceAccessKind.Allow);
                        }
                    }
                    else
                    {
                        _logger.LogError("Skin folder not found at {location}", skinPath);
                    }
                }

                _coreWebViewInitTask.TrySetResult();
            }
            else
            {
                _logger.LogError(args.InitializationException, "Core web view initialization error.");

                // The exception's type decides which catch clause in the retry loop handles it.
                _coreWebViewInitTask.TrySetException(args.InitializationException);
            }
        };

        try
        {
            // This creates the core view using the creation properties set above; a failure here
            // faults the first awaited task.
            await blazorWebView.WebView.EnsureCoreWebView2Async();
            _blazorWebViewInitTask.TrySetResult();
        }
        catch (Exception ex)
        {
            _blazorWebViewInitTask.TrySetException(ex);
        }
    }

    private void OnCoreWebViewProcessFailed(object? sender, CoreWebView2ProcessFailedEventArgs e)
    {
        // Only logs; the view is not recreated.
        _logger.LogCritical("Host window web view failed. Reason [{reason}] Process fail kind [{failKind}].", e.Reason, e.ProcessFailedKind);
    }

    #endregion
}
