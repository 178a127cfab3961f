/*
 * Resolves executable and personal-file paths from a per-executable graph that is fetched once and
 * kept in _appExeGraphCache, and uses the same graph to decide whether an executable can be found,
 * whether the logged-in user meets its age rating, and whether it may start while another run is
 * active. It reacts to Windows session events, settings changes and security-profile updates,
 * either stopping the client or reapplying the current security profile. Fullscreen and lock
 * presentation changes are marshalled onto the WPF dispatcher, and their outcome is returned as a
 * status object instead of being thrown. Plugins are composed once under a lock, and trace output
 * is written only while the shared Serilog level switch is at Verbose. Public events are raised by
 * invoking each subscriber separately, so one failing handler does not stop the rest, and several
 * raisers also forward the change through EventNotifyOfAsync.
 */
using CoreLib;
using CoreLib.Tools;
using Gizmo;
using Gizmo.Client;
using Gizmo.DAL.Entities;
using Gizmo.Web.Api.Messaging;
using Microsoft.Extensions.Logging;
using Microsoft.Win32;
using NetLib;
using SharedLib;
using SharedLib.Configuration;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using Application = System.Windows.Application;

namespace Client
{
    public sealed partial class GizmoClient : NetworkBase, IClient, IProcessMonitor, IClinetCompositionService, IGizmoClient, IImageService
    {
        #region Event Handlers

        /// <summary>
        /// Recomputes the current security profile from SecurityProfiles and
        /// GroupConfiguration.SecurityProfile. SingleOrDefault yields null when no profile matches,
        /// and throws when more than one matches; that exception is not caught here and reaches the
        /// caller. Pass initial as true to update state and raise the event without reactivating
        /// the profile.
        /// </summary>
        private void OnSecurityProfilesChanged(bool initial = false)
        {
            this.CurrentSecurityProfile = this.SecurityProfiles
                 .Where(profile => profile.Id == GroupConfiguration.SecurityProfile)
                 .SingleOrDefault();
            // Sets the variable for this process, so processes started afterwards inherit the
            // profile name. An empty string is used when there is no current profile.
            Environment.SetEnvironmentVariable("CUR_SEC_PROFILE", this.CurrentSecurityProfile?.Name ?? string.Empty);
            // Comparing with true turns the nullable result into false when there is no current
            // profile, so Task Manager counts as disabled only when a matching profile carries a
            // TaskManager policy.
            this.TaskManagerDisabled = CurrentSecurityProfile?.Policies
                .Where(policy => policy.Type == SecurityPolicyType.TaskManager)
                .Any() == true;
            // The change event is raised before any reactivation below, on both initial and later
            // calls.
            RaiseSecuirtyPoriflesChanged(initial);
            // The profile is reapplied only on later changes, and only when a profile was found
            // and security is on; IsSecurityEnabled is passed through as the enable flag.
            if (!initial && this.CurrentSecurityProfile != null && IsSecurityEnabled)
            {
                ActivateSecurityProfile(IsSecurityEnabled, withDialog: false);
            }
        }
        /// <summary>
        /// Reacts only to TurnOffTimeOut changes, and only while no user is logged in and
        /// maintenance is off; every other property change is ignored. A sender that is not
        /// ClientSettings throws on the cast, and that exception is caught and logged like any
        /// other failure.
        /// </summary>
        private void OnSettingsChanged(object? sender, PropertyChangedEventArgs e)
        {
            try
            {
                var settings = (ClientSettings)sender;
                if (e.PropertyName == nameof(settings.TurnOffTimeOut) &&
                    !IsUserLoggedIn && !IsInMaintenance)
                {
                    InitShutdownTimer();
                }
            }
            catch (Exception ex)
            {
                LogAddError("Could not process settings change.", ex, LogCategories.Error);
            }
        }

        /// <summary>
        /// Returns the imaging helper's byte array for the given window handle unchanged, with the
        /// cursor included when requested.
        /// </summary>
        private byte[] OnScreenCaptureRequest(nint windowHandle, bool includeCursor)
        {
            return CoreLib.Imaging.Imaging.CaptureWindowImageBytes(windowHandle, includeCursor, 50);
        }
        /// <summary>
        /// Any mouse event on the tray icon leaves maintenance mode, whatever the button. The
        /// handler is async void, so its exceptions cannot be observed by the caller and must be
        /// caught and logged here.
        /// </summary>
        private async void OnTrayIconEvent(object sender,
            System.Windows.Forms.MouseEventArgs e)
        {
            try
            {
                await DisableMaintenanceAsync();
            }
            catch (Exception ex)
            {
                LogAddError(nameof(DisableMaintenanceAsync), ex, LogCategories.Failure);
            }
        }
        /// <summary>
        /// Detaches itself before stopping, so the handler runs once per subscription even if
        /// further session-ended events arrive while Stop is running.
        /// </summary>
        private void OnSessionEnded(object sender, SessionEndedEventArgs e)
        {
            SystemEvents.SessionEnded -= OnSessionEnded;
            Stop(false, false, ProcessExitCode.ForceLogoff);
        }
        /// <summary>
        /// Only logoff, console disconnect and lock stop the client. Other reasons, such as unlock
        /// or remote connect, fall through the switch and are ignored.
        /// </summary>
        private void OnSessionSwitch(object sender,
            SessionSwitchEventArgs e)
        {
            switch (e.Reason)
            {
                case SessionSwitchReason.SessionLogoff:
                case SessionSwitchReason.ConsoleDisconnect:
                case SessionSwitchReason.SessionLock:
                    // Unsubscribes before Stop, so a later lock or logoff cannot call Stop a
                    // second time.
                    SystemEvents.SessionSwitch -= OnSessionSwitch;
                    Stop(false, false, ProcessExitCode.ForceLogoff);
                    break;
            }
        }

        #endregion

        /// <summary>
        /// On a cache miss the graph is fetched and offered to GetOrAdd. If two callers miss at the
        /// same time, both fetch, but GetOrAdd returns whichever graph was stored first, so every
        /// caller ends up with the same instance. Entries are never removed here, so later changes
        /// to the graph are not seen through this method.
        /// </summary>
        private async Task<AppExe> AppExeGraphGetAsync(int executableId, CancellationToken cancellationToken = default)
        {
            if(!_appExeGraphCache.TryGetValue(executableId, out AppExe graph))
            {

                graph = await AppExeExecutionGraphGetAsync(executableId);
                return _appExeGraphCache.GetOrAdd(executableId, graph);
            }
            return graph;
        }
        /// <summary>
        /// Builds the launch path from the cached graph and returns an empty string when the path
        /// is empty or on any failure, which is logged. For example,
        /// "%ENTRYPUBLISHER%\%ENTRYTITLE%\%SystemDrive%.exe" with publisher "PubA" and title "Game"
        /// first becomes "PubA\Game\%SystemDrive%.exe", and the environment variable is then
        /// expanded.
        /// </summary>
        public async Task<string> AppExePathGetAsync(int appExeId, CancellationToken cancellationToken)
        {
            try
            {
                var graph = await AppExeGraphGetAsync(appExeId, cancellationToken)
                    .ConfigureAwait(continueOnCapturedContext: false);
                var publisherName = graph.App?.Publisher?.Name;
                var developerName = graph.App?.Developer?.Name;
                var appTitle = graph.App?.Title;
                var exePath = graph.ExecutablePath;
                if (!string.IsNullOrEmpty(exePath))
                {
                    // The tokens are matched without regard to case. A missing app, publisher,
                    // developer or title is replaced with an empty string, which can leave an
                    // empty path segment. Tokens are substituted before environment expansion, so
                    // a %NAME% inside a metadata value is expanded as well.
                    exePath = exePath.Replace("%ENTRYPUBLISHER%", publisherName ?? string.Empty, StringComparison.InvariantCultureIgnoreCase);
                    exePath = exePath.Replace("%ENTRYDEVELOPER%", developerName ?? string.Empty, StringComparison.InvariantCultureIgnoreCase);
                    exePath = exePath.Replace("%ENTRYTITLE%", appTitle ?? string.Empty, StringComparison.InvariantCultureIgnoreCase);
                    exePath = Environment.ExpandEnvironmentVariables(exePath);
                    return exePath;
                }
                return string.Empty;
            }
            catch (Exception ex)
            {
                Logger.LogError(ex, "Failed to obtain app exe file path {appExeId}.", appExeId);
            }
            return string.Empty;
        }
        /// <summary>
        /// Looks the personal file up by id in the executable's graph. An unknown id throws
        /// ArgumentException, which is caught, logged and turned into an empty string. Entries of
        /// type File always give an empty string, so only the other types get a path.
        /// </summary>
        public async Task<string> PersonalFilePathGetAsync(int appExeId, int personalFileId, CancellationToken cancellationToken = default)
        {
            try
            {
                var graph = await AppExeGraphGetAsync(appExeId, cancellationToken);
                var publisherName = graph.App?.Publisher?.Name;
                var developerName = graph.App?.Developer?.Name;
                var appTitle = graph.App?.Title;
                var personalFile = (graph.PersonalFiles.Where(personalFile => personalFile.PersonalFileId == personalFileId).FirstOrDefault() ?? throw new ArgumentException("Invalid personal file id.")).PersonalFile;
                if (personalFile.Type == PersonalUserFileType.File)
                    return string.Empty;
                // A null or whitespace Source is returned as-is without substitution, so the
                // result can be null as well as empty.
                var filePath = personalFile.Source;
                var expandedPath = filePath;
                if (!string.IsNullOrWhiteSpace(filePath))
                {
                    filePath = filePath.Replace("%ENTRYPUBLISHER%", publisherName ?? string.Empty, StringComparison.InvariantCultureIgnoreCase);
                    filePath = filePath.Replace("%ENTRYDEVELOPER%", developerName ?? string.Empty, StringComparison.InvariantCultureIgnoreCase);
                    filePath = filePath.Replace("%ENTRYTITLE%", appTitle ?? string.Empty, StringComparison.InvariantCultureIgnoreCase);
                    expandedPath = Environment.ExpandEnvironmentVariables(filePath);
                }
                return expandedPath;
            }
            catch (Exception ex)
            {
                this.Logger.LogError(ex, "Failed to obtain personal file path {appExeId}, personal file id {personalFileId}", appExeId, personalFileId);
            }
            return string.Empty;
        }

        /// <summary>
        /// Unless ignoreDeployments is set, an executable with any deployment counts as present
        /// without touching the disk. Otherwise the resolved path must be non-empty and point to an
        /// existing file. Every failure yields false.
        /// </summary>
        public async Task<bool> AppExeFileExistsAsync(int appExeId, bool ignoreDeployments = false, CancellationToken cancellationToken = default)
        {
            try
            {
                if (!ignoreDeployments)
                {
                    var hasDeployments = (await AppExeGraphGetAsync(appExeId, cancellationToken)
                        .ConfigureAwait(continueOnCapturedContext: false)).Deployments.Any();
                    if (hasDeployments)
                        return true;
                }
                var exePath = await AppExePathGetAsync(appExeId, cancellationToken)
                    .ConfigureAwait(continueOnCapturedContext: false);
                if (string.IsNullOrEmpty(exePath))
                    return false;
                return File.Exists(exePath);
            }
            catch (Exception ex)
            {
                Logger.LogError(ex, "Failed to determine if executable file exists, executable id {appExeId}", appExeId);
            }
            return false;
        }
        /// <summary>
        /// Checks for a directory, not a file. Together with PersonalFilePathGetAsync returning
        /// empty for File-type entries, this means those entries always report false.
        /// </summary>
        public async Task<bool> PersonalFileExistAsync(int appExeId, int personalFileId, CancellationToken cancellationToken = default)
        {
            try
            {
                var filePath = await PersonalFilePathGetAsync(appExeId, personalFileId, cancellationToken)
                .ConfigureAwait(continueOnCapturedContext: false);
                if (string.IsNullOrWhiteSpace(filePath))
                    return false;
                return Directory.Exists(filePath);
            }
            catch (Exception ex)
            {
                Logger.LogError(ex, "Failed to determine if personal file exists, executable id {appExeId}, personal file id {personalFileId}", appExeId, personalFileId);
            }
            return false;
        }

        /// <summary>
        /// Thin wrapper that forwards to GetExecutionContextAsync without capturing the
        /// synchronization context.
        /// </summary>
        public async Task<IAppExecutionContextResult> AppExeExecutionContextGetAsync(int appExeId, CancellationToken cancellationToken = default)
        {
            return await GetExecutionContextAsync(appExeId, cancellationToken).ConfigureAwait(continueOnCapturedContext: false);

        }

        /// <summary>
        /// Passes without any lookup when age ratings are off or Settings is null, when no user is
        /// logged in, or when the current user is a guest. Only an actual rating comparison or a
        /// failure can give false, and a failure always does.
        /// </summary>
        public async Task<bool> AppExePassAgeRatingAsync(int appExeId, CancellationToken cancellationToken = default)
        {
            if (Settings?.IsAgeRatingsEnabled != true)
                return true;
            if (!IsUserLoggedIn)
                return true;
            if (this.IsCurrentUserIsGuest)
                return true;

            try
            {
                var appExe = await AppExeGraphGetAsync(appExeId, cancellationToken)
                    .ConfigureAwait(continueOnCapturedContext: false);
                var ratingType = appExe.App.AgeRatingType;
                var rateCode = appExe.App.AgeRating;
                // Apps without a rating system pass at once, before any rating code is
                // interpreted.
                if (ratingType == AgeRatingType.None)
                    return true;
                // Rating types not listed in the switch leave minAge at 0, so any user with a
                // known birth date passes them.
                uint minAge = 0;
                switch (ratingType)
                {
                    case AgeRatingType.Age:
                        // A plain age code is used directly, and codes of zero or below become 0.
                        // For example, 16 requires age 16 and -1 requires nothing.
                        minAge = (uint)(rateCode > 0 ? rateCode : 0);
                        break;
                    case AgeRatingType.PlayingEdge:
                        // PEGI and ESRB codes are cast to their enums, and the minimum age is read
                        // from the AgeRatingAttribute on the matching member.
                        minAge = ((PEGI)rateCode).GetAttributeOfType<AgeRatingAttribute>().Age;
                        break;
                    case AgeRatingType.EntertainmentSoftwareRatingBoard:
                        minAge = ((ESRB)rateCode).GetAttributeOfType<AgeRatingAttribute>().Age;
                        break;

                }
                // If CurrentUser is null, the lifted comparison of null with minAge is false, so
                // the check fails. A user aged 15 against minAge 16 also fails, while a user aged
                // 16 passes.
                return CurrentUser?.BirthDate.Age() >= minAge;
            }
            catch (Exception ex)
            {
                Logger.LogError(ex, "Failed to pass app exe age rating check, app exe {appExeId}", appExeId);
            }
            return false;
        }

        /// <summary>
        /// Passes at once when the concurrent limit is off or Settings is null, or when the
        /// executable opts out through DisableConcurrentExecRestriction. Otherwise it passes only
        /// when no execution context for this executable is active. Failures give false.
        /// </summary>
        public async Task<bool> AppExeExecutionLimitPassAsync(int appExeId, CancellationToken cancellationToken = default)
        {
            if (Settings?.IsConcurrentExecutionLimitEnabled != true)
                return true;
            try
            {
                var appExe = await AppExeGraphGetAsync(appExeId, cancellationToken).ConfigureAwait(continueOnCapturedContext: false);
                if (appExe.Options.HasFlag(ExecutableOptionType.DisableConcurrentExecRestriction))
                    return true;
                // A count of 0 passes and 1 or more fails, so at most one run of a restricted
                // executable is allowed at a time.
                return await this.ExecutionContextActiveCountGetAsync(appExeId, cancellationToken) <= 0;
            }
            catch (Exception ex)
            {
                Logger.LogError(ex, "Failed to pass execution context limit check, app exe id {appExeId}.", appExeId);
            }
            return false;
        }

        /// <summary>
        /// Comparing with false makes null count as a pass. The check therefore succeeds with no
        /// current profile, with a null Profiles list, or when the list contains appId, and fails
        /// only when a list exists without the id.
        /// </summary>
        public bool AppCurrentProfilePass(int appId)
        {
            var curProfile = CurrentAppProfile;
            return curProfile?.Profiles?.Contains(appId) != false;
        }

        public Task<FullScreenEnterResult> EnterFullSceenAsync(FullScreenEnterOptions enterOptions = null, CancellationToken cancellationToken = default)
        {
            // Linux is rejected up front with a Fail result instead of an exception; every other
            // platform goes through the dispatcher path below.
            if (this.OSPlatform == OSPlatform.Linux) //For common code analyzer which says os plaform should be BrowserOrLinux
            {
                var msg = $"Session environment {OSPlatform.Linux} not supported.";
                return Task.FromResult(new FullScreenEnterResult(CoreLib.ResultStatus.Fail, new Exception(msg)));
            }
            // All window and lock work runs on the WPF dispatcher thread, because window
            // properties can only be changed there; the returned task completes when that delegate
            // finishes.
            return Application.Current.Dispatcher.InvokeAsync(() =>
            {
                try
                {
                    // A null options object is replaced by defaults, so callers can pass nothing.
                    enterOptions ??= new FullScreenEnterOptions();
                    SessionLockReason lockReason = enterOptions.IsFullscreen ?
                       SessionLockReason.UIFullscreen : SessionLockReason.UINormal;
                    // A lock is entered only when one is requested and the session is not yet
                    // locked, and a failed lock returns before any window is touched. An already
                    // locked session only has its message, reason and tray icon refreshed, even if
                    // LockSession is false.
                    if (enterOptions.LockSession && !this.IsLocked)
                    {
                        var lockResult = EnterLock(lockReason, 
                            enterOptions.LockMessage, enterOptions.TrayIcon);
                        if(lockResult.Status != ResultStatus.Ok)
                            return new FullScreenEnterResult(lockResult);
                    }
                    else if (this.IsLocked)
                    {
                        this.UpdateLockInfo(enterOptions.LockMessage, lockReason, enterOptions.TrayIcon);
                    }
                    if (enterOptions.Parent is Window parentWindow)
                    {
                        // An existing owner is kept. For explicit Launcher or ContainerWindow
                        // owners, a missing window throws, and the catch below turns that into a
                        // Fail result. Automatic and unknown values prefer the container window
                        // over the launcher.
                        if (parentWindow.Owner is null)
                        {
                            switch (enterOptions.OwnerType)
                            {
                                case ClientOwner.Launcher:
                                    var launcherWindow = LauncherWindow;
                                    if (launcherWindow is null)
                                        throw new Exception("Launcher window unavailable.");
                                    parentWindow.Owner = launcherWindow;
                                    break;
                                case ClientOwner.ContainerWindow:
                                    var containerWindow = ContainerWindow;
                                    if (containerWindow is null)
                                        throw new Exception("Container window unavailable.");
                                    parentWindow.Owner = containerWindow;
                                    break;
                                case ClientOwner.Automatic:
                                default:
                                    var defaultOwner = ContainerWindow as Window ?? LauncherWindow;
                                    if (defaultOwner is null)
                                        throw new Exception("Window owner unavailable.");
                                    parentWindow.Owner = defaultOwner;
                                    break;
                            }
                        }
                        if (enterOptions.Screen != null)
                        {
                            // Screen bounds come in device pixels and are divided by the window's
                            // device transform scale to get WPF device-independent units. With a
                            // scale of 1.5 and a 1920x1080 screen at X 1920, the result is Left
                            // 1280, Width 1280 and Height 720.
                            var screen = new Rect(enterOptions.Screen.Bounds.Location.X,
                                enterOptions.Screen.Bounds.Location.Y,
                                enterOptions.Screen.Bounds.Width,
                                enterOptions.Screen.Bounds.Height);
                            var dpiX = (float)PresentationSource.FromVisual(parentWindow).CompositionTarget.TransformToDevice.M11;
                            var dpiY = (float)PresentationSource.FromVisual(parentWindow).CompositionTarget.TransformToDevice.M22;
                            parentWindow.Left = screen.Left / dpiX;
                            parentWindow.Top = screen.Top / dpiY;
                            parentWindow.Width = screen.Width / dpiX;
                            parentWindow.Height = screen.Height / dpiY;
                        }
                        // Together, Maximized and WindowStyle None make the window cover its
                        // screen without a frame. The cursor is hidden only for true fullscreen,
                        // and the window is activated only when requested and not already active.
                        parentWindow.ShowInTaskbar = false;
                        parentWindow.WindowStartupLocation = enterOptions.Location;
                        parentWindow.WindowState = WindowState.Maximized;
                        parentWindow.WindowStyle = WindowStyle.None;
                        parentWindow.Visibility = Visibility.Visible;
                        parentWindow.Topmost = enterOptions.TopMost;
                        if (enterOptions.IsFullscreen)
                            parentWindow.Cursor = Cursors.None;
                        if (enterOptions.IsActive && !parentWindow.IsActive)
                            parentWindow.Activate();
                    }
                    // The screen state and CursorDisabled are updated even when no Parent window
                    // was supplied.
                    this.UpdateScreenInfo(SessionScreenStatus.Enter, enterOptions.IsFullscreen);
                    this.CursorDisabled = enterOptions.IsFullscreen;
                    return new FullScreenEnterResult(CoreLib.ResultStatus.Ok);
                }
                catch (Exception ex)
                {
                    LogAddError(nameof(EnterFullSceenAsync), ex, LogCategories.Error);
                    // Failures are logged and returned in the result, so the returned task does
                    // not fault for errors raised inside the delegate.
                    return new FullScreenEnterResult(CoreLib.ResultStatus.Fail, ex);
                }
            }).Task;

        }

        /// <summary>
        /// Reverses EnterFullSceenAsync on the dispatcher thread. The session is unlocked only when
        /// requested and currently locked, and a failed unlock returns before any window change.
        /// Each window change depends on its own option flag.
        /// </summary>
        public Task<FullScreenExitResult> ExitFullSceenAsync(FullScreenExitOptions exitOptions = null, CancellationToken cancellationToken = default)
        {

            return Application.Current.Dispatcher.InvokeAsync(() =>
            {
                try
                {
                    exitOptions ??= new FullScreenExitOptions();
                    if (exitOptions.LockSession && this.IsLocked)
                    {
                        var lockResult = ExitLock();
                        if(lockResult.Status != ResultStatus.Ok)
                            return new FullScreenExitResult(lockResult);
                    }
                    if (exitOptions.Parent is Window parentWindow)
                    {
                        parentWindow.ShowInTaskbar = false;
                        parentWindow.WindowStartupLocation = exitOptions.Location;
                        // Restores the normal state and clears Topmost. The window style comes
                        // from the options rather than from what the window had before entering.
                        parentWindow.WindowState = WindowState.Normal;
                        parentWindow.Topmost = false;
                        parentWindow.WindowStyle = exitOptions.WindowStyle;
                        if (exitOptions.SetCursorDefault)
                            parentWindow.Cursor = Cursors.Arrow;
                        if (exitOptions.HideWindow)
                            parentWindow.Hide();
                        if (exitOptions.DisableOwner)
                            parentWindow.Owner = null;

                    }
                    // The cursor flag is cleared only when EnableCursor is set, and it is written
                    // only when it is not already false.
                    if (exitOptions.EnableCursor)
                    {
                        if (this.CursorDisabled != false)
                            this.CursorDisabled = false;
                    }
                    // The exit status is reported even when no Parent was given and the lock was
                    // left unchanged.
                    this.UpdateScreenInfo(SessionScreenStatus.Exit, false);

                    return new FullScreenExitResult(ResultStatus.Ok);
                }
                catch (Exception ex)
                {
                    LogAddError(nameof(ExitFullSceenAsync), ex, LogCategories.Error);
                    return new FullScreenExitResult(CoreLib.ResultStatus.Fail, ex);
                }
            }).Task;
        }

        /// <summary>
        /// Runs the lock handler on the thread pool and returns its task; the exit variant below
        /// works the same way.
        /// </summary>
        public Task UserLockEnterAsync()
        {
            return Task.Run(OnEnterUserLock);
        }
        public Task UserLockExitAsync()
        {
            return Task.Run(OnExitUserLock);
        }

        #region Composition

        /// <summary>
        /// Set to true once by LoadPlugins, whether or not composition succeeded.
        /// </summary>
        public bool IsComposed
        {
            get => _isComposed;
            protected set => SetProperty(ref _isComposed, value);
        }
        public T GetExportedValue<T>()
        {
            return PluginManager.GetExportedValue<T>();
        }
        /// <summary>
        /// Rejects a null assembly before it reaches the plugin manager.
        /// </summary>
        public void AddAssembly(Assembly assembly)
        {
            if (assembly == null)
                throw new ArgumentNullException("assembly");
            PluginManager.AddAssembly(assembly);
        }
        public IEnumerable<T> GetExportedValues<T>()
        {
            return PluginManager.GetExportedValues<T>();
        }
        public IEnumerable<Lazy<T, TMetadataView>> GetExports<T, TMetadataView>()
        {
            return PluginManager.GetExports<T, TMetadataView>();
        }
        /// <summary>
        /// The lock together with the IsComposed check makes composition run at most once, even
        /// when called from several threads. The finally block marks it composed even after a
        /// failure, so a failed composition is never retried.
        /// </summary>
        internal void LoadPlugins()
        {
            lock (_initializationOpLock)
            {
                if (IsComposed)
                    return;
                try
                {
                    // Scope, plugin configuration and plugin path must be set before Compose,
                    // which reads them. The cast assumes Settings is a SharedSettings.
                    PluginManager.Scope = ModuleScopes.Client;
                    PluginManager.Configurations = ((SharedSettings)Settings).Plugins;
                    PluginManager.PluginsPath = Settings.PluginsPath;
                    RaiseActivityChange(ClientStartupActivity.LoadingPlugins);

                    // Per-plugin failures come back in errors instead of being thrown. Type-load
                    // errors are broken down into their loader exceptions, so each failing type is
                    // logged separately.
                    PluginManager.Compose(
                        this, out System.Collections.Generic.IList<Exception> errors);
                    foreach (Exception pluginLoadError in errors)
                    {
                        if (pluginLoadError is ReflectionTypeLoadException pluginTypeLoadError)
                        {
                            foreach (Exception pluginTypeLoadException in pluginTypeLoadError.LoaderExceptions)
                                LogAddError("Plugin load failed.", pluginTypeLoadException, LogCategories.Failure);
                        }
                        else
                        {
                            LogAddError("Failed to load plugin library.", pluginLoadError, LogCategories.Error);
                        }
                    }
                }
                catch (ReflectionTypeLoadException typeLoadEx)
                {
                    LogAddError("Plugins type load exception.",typeLoadEx, LogCategories.Error);
                    foreach (Exception pluginTypeLoadException in typeLoadEx.LoaderExceptions)
                        LogAddError("Plugin load failed.", pluginTypeLoadException, LogCategories.Failure);
                }
                catch (Exception ex)
                {
                    LogAddError("Plugins initialization failed.", ex, LogCategories.Error);
                }
                finally
                {
                    IsComposed = true;
                }
            }
        }

        #endregion

        #region Assembly Resolvers

        /// <summary>
        /// Empty handler: assembly loads are observed but nothing is done with them.
        /// </summary>
        private void OnAssemblyLoad(object? sender, AssemblyLoadEventArgs args)
        {
        }

        /// <summary>
        /// Returning null means this handler resolves nothing, so resolution goes on as if it were
        /// not attached; the type resolver below behaves the same way.
        /// </summary>
        private Assembly? OnAssemblyResolve(object? sender, ResolveEventArgs args)
        {
            return null;
        }
        private Assembly? OnTypeResolve(object? sender, ResolveEventArgs args)
        {
            return null;
        }

        #endregion

        #region Tracing&Diagnostics

        /// <summary>
        /// True only while the shared Serilog level switch is at Verbose. Setting it to false moves
        /// the level to Error, not back to the level it had before.
        /// </summary>
        public bool TraceEnabled
        {
            get => EntryPoint.LOG_EVENT_LEVEL.MinimumLevel == Serilog.Events.LogEventLevel.Verbose;
            set => EntryPoint.LOG_EVENT_LEVEL.MinimumLevel = value ?
                Serilog.Events.LogEventLevel.Verbose :
                Serilog.Events.LogEventLevel.Error;
        }
        /// <summary>
        /// Both exception overloads drop null exceptions and then forward the exception text as the
        /// detail to the string overload. The caller attributes are filled in by the compiler at
        /// each call site.
        /// </summary>
        public void TraceWrite(Exception ex,
           [CallerMemberName] string? memberName = "",
           [CallerFilePath] string? sourceFilePath = "",
           [CallerLineNumber] int sourceLineNumber = 0)
        {
            if (ex == null)
                return;
            if (TraceEnabled)
                this.TraceWrite(ex.Message, ex.ToString(), memberName, sourceFilePath, sourceLineNumber);
        }
        public void TraceWrite(string message, Exception ex,
           [CallerMemberName] string? memberName = "",
           [CallerFilePath] string? sourceFilePath = "",
           [CallerLineNumber] int sourceLineNumber = 0)
        {
            if (ex == null)
                return;
            if (TraceEnabled)
                this.TraceWrite(message, ex.ToString(), memberName, sourceFilePath, sourceLineNumber);

        }
        /// <summary>
        /// Empty or whitespace messages are dropped, and nothing is built unless tracing is on. The
        /// output has the form "now [mode] message [Member][42][path]", followed by a "Detail:"
        /// line when detail text is given, and is written to the System.Diagnostics.Trace
        /// listeners.
        /// </summary>
        public void TraceWrite(string baseMessage, string detailMessage = null,
            [CallerMemberName] string? memberName = "",
            [CallerFilePath] string? sourceFilePath = "",
            [CallerLineNumber] int sourceLineNumber = 0)
        {
            if (string.IsNullOrWhiteSpace(baseMessage))
                return;
            if (TraceEnabled)
            {
                string outputMessage = $"{DateTime.Now} [{GizmoClient.COMPILE_MODE}] {baseMessage} [{memberName}][{sourceLineNumber}][{sourceFilePath}]";
                if (detailMessage != null)
                    outputMessage = $"{outputMessage}\nDetail: {detailMessage}";


                System.Diagnostics.Trace.WriteLine(outputMessage);
            }
        }

        #region App Domain Handlers
        private void OnDebugAssemblyLoad(object? sender, AssemblyLoadEventArgs args)
        {
        }

        /// <summary>
        /// Logs the exception when it is an Exception object and then always stops the client.
        /// Logging failures are swallowed so they cannot prevent the Stop call.
        /// </summary>
        private void OnAppDomainUnhandledException(object sender,
          UnhandledExceptionEventArgs e)
        {
            Exception? ex = e.ExceptionObject as Exception;
            if (ex != null)
            {
                try
                {
                    Logger.LogCritical(ex, "Client app domain unhandled exception. Client will exit.");
                    LogAddError("Unhandled exception occured. Client will exit.", ex, LogCategories.Failure);
                }
                catch { }
            }
            Stop(false, true);
        }

        #endregion

        #region Winforms

        /// <summary>
        /// Marks some dispatcher exceptions as handled so the UI keeps running. Exceptions not
        /// matched by any branch stay unhandled and go on to WPF's default handling.
        /// </summary>
        private void OnDispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            try
            {
                // The type checks use the innermost exception, while ExceptionHelper below
                // receives the original outer exception.
                var exception = e.Exception.GetBaseException();

                // An ArgumentException, or one specific COM error code, raised through the
                // Dispatcher is absorbed silently without logging.
                if (exception is ArgumentException && sender is System.Windows.Threading.Dispatcher)
                {
                    e.Handled = true;
                    return;
                }

                if (exception is COMException comEx)
                {
                    if (comEx.ErrorCode == -2147023728 && sender is System.Windows.Threading.Dispatcher)
                    {
                        e.Handled = true;
                        return;
                    }
                }

                // The counter is never reset, so only the first absorbed exception in the
                // process's lifetime is logged and later ones are counted only.
                if (ExceptionHelper.IsHandalableException(e.Exception))
                {
                    e.Handled = true;
                    Interlocked.Increment(ref _unhandledUiExceptionsCount);
                    if (_unhandledUiExceptionsCount == 1)
                        LogAddError("UI Unhandled exception occured. Client will continue executing.", e.Exception, LogCategories.Failure);
                }
            }
            catch (Exception ex)
            {
                Logger.LogError(ex, "Error in dispatcher unhandled exception handler.");
            }
        }
        #endregion
        #endregion

        #region Events

        public event EventHandler<CollectionChangeEventArgs>? ExecutionContextCollectionChange;
        public event EventHandler<Gizmo.Client.ShutDownEventArgs>? ShutDown;
        public event EventHandler<Gizmo.Client.StartUpEventArgs>? StartUp;
        public event EventHandler<Gizmo.Client.UserProfileChangeArgs>? UserProfileChange;
        public event EventHandler<Gizmo.Client.UserPasswordChangeEventArgs>? UserPasswordChange;
        public event EventHandler<Gizmo.Client.UserLoginStateChangeEventArgs>? LoginStateChange;
        public event EventHandler<Gizmo.Client.LockStateEventArgs>? LockStateChange;
        public event EventHandler<Gizmo.Client.IdChangeEventArgs>? IdChange;
        public event EventHandler<Gizmo.Client.SecurityStateArgs>? SecurityStateChange;
        public event EventHandler<Gizmo.Client.ClientExecutionContextStateArgs>? ExecutionContextStateChange;
        public event EventHandler<Gizmo.Client.ClientActivityEventArgs>? ActivityChange;
        public event EventHandler<Gizmo.Client.OutOfOrderStateEventArgs>? OutOfOrderStateChange;
        public event EventHandler<Gizmo.Client.ApplicationRateEventArgs>? ApplicationRated;
        public event EventHandler<Gizmo.Client.ProfilesChangeEventArgs>? AppProfilesChange;
        public event EventHandler<Gizmo.Client.ProfilesChangeEventArgs>? SecurityProfilesChange;
        public event EventHandler<Gizmo.Client.GroupConfigurationChangeEventArgs>? GroupConfigurationChange;
        public event EventHandler<Gizmo.Client.MaintenanceEventArgs>? MaintenanceModeChange;
        public event EventHandler<Gizmo.Client.UserBalanceEventArgs>? UserBalanceChange;
        public event EventHandler<Gizmo.Client.UsageSessionChangeEventArgs>? UsageSessionChange;
        public event EventHandler<Gizmo.Client.UserIdleEventArgs>? UserIdleChange;
        public event EventHandler<Gizmo.Client.OrderStatusChangeEventArgs>? OrderStatusChange;
        public event EventHandler<Gizmo.Client.LanguageChangeEventArgs>? LanguageChange;
        public event EventHandler<Gizmo.Client.ReservationChangeEventArgs>? ReservationChange;
        public event EventHandler<Gizmo.Client.GracePeriodChangeEventArgs>? GracePeriodChange;
        public event EventHandler<Gizmo.Client.UserLockChangeEventArgs>? UserLockChange;
        public event EventHandler<Gizmo.Client.AppEnterpriseChangeEventArgs>? AppEnterpriseChange;
        public event EventHandler<Gizmo.Client.AppCategoryChangeEventArgs>? AppCategoryChange;
        public event EventHandler<Gizmo.Client.HostGroupChangeEventArgs>? HostGroupChange;
        public event EventHandler<Gizmo.Client.AppChangeEventArgs>? AppChange;
        public event EventHandler<Gizmo.Client.AppExeChangeEventArgs>? AppExeChange;
        public event EventHandler<Gizmo.Client.FeedChangeEventArgs>? FeedChange;
        public event EventHandler<Gizmo.Client.NewsChangeEventArgs>? NewsChange;
        public event EventHandler<Gizmo.Client.PersonalFileChangeEventArgs>? PersonalFileChange;
        public event EventHandler<Gizmo.Client.AppLinkChangeEventArgs>? AppLinkChange;
        public event EventHandler<Gizmo.Client.ConnectionStateEventArgs> ConnectionStateChange;
        public event EventHandler<IAPIEventMessage>? OnAPIEventMessage;
        #endregion

        #region Safe Event Raisers

        /// <summary>
        /// Every raiser below copies the event to a local first, so a subscriber removed on another
        /// thread cannot null it mid-raise. Each delegate in the invocation list is then called on
        /// its own and its exceptions are logged, so later subscribers still run.
        /// </summary>
        private void RaiseApplicationRated(int appId, Gizmo.IRating overallRating, Gizmo.IRating userRating)
        {

            var currentHandler = this.ApplicationRated;
            if (currentHandler != null)
            {
                Gizmo.Client.ApplicationRateEventArgs args = new(appId, overallRating, userRating);
                foreach (EventHandler<Gizmo.Client.ApplicationRateEventArgs> handler in currentHandler.GetInvocationList())
                {
                    try
                    {
                        handler(this, args);
                    }
                    catch (Exception ex)
                    {
                        LogAddError("ApplicationRated handler exception occoured.", ex, LogCategories.Failure);
                    }
                }
            }
        }

        private void RaiseActivityChange(ClientStartupActivity activity)
        {
            var currentHandler = this.ActivityChange;
            if (currentHandler != null)
            {
                Gizmo.Client.ClientActivityEventArgs args = new(activity);
                foreach (EventHandler<Gizmo.Client.ClientActivityEventArgs> handler in currentHandler.GetInvocationList())
                {
                    try
                    {
                        handler(this, args);
                    }
                    catch (Exception ex)
                    {
                        LogAddError("ContainerChange handler exception occoured.", ex, LogCategories.Failure);
                    }
                }
            }
        }
        /// <summary>
        /// The event args are built even when there are no subscribers. The change is always
        /// forwarded through EventNotifyOfAsync after the local handlers, using a separate args
        /// instance.
        /// </summary>
        private void RaiseOutOfOrderChange(bool isOutOfOrder)
        {
            var currentHandler = OutOfOrderStateChange;
            Gizmo.Client.OutOfOrderStateEventArgs args = new(isOutOfOrder);
            if (currentHandler != null)
            {
                foreach (EventHandler<Gizmo.Client.OutOfOrderStateEventArgs> handler in currentHandler.GetInvocationList())
                {
                    try
                    {
                        handler(this, args);
                    }
                    catch (Exception ex)
                    {
                        LogAddError("OutOfOrderStateChange handler exception occoured.", ex, LogCategories.Failure);
                    }
                }
            }
            EventNotifyOfAsync(ClientEventTypes.OUT_OF_ORDER_CHANGED, new OutOfOrderStateEventArgs(isOutOfOrder));
        }
        private void RaiseIdChange(int oldId, int newId)
        {
            // The constructor takes the new id first and the old id second, the reverse of this
            // method's parameter order.
            var args = new Gizmo.Client.IdChangeEventArgs(newId, oldId);
            var currentHandler = this.IdChange;
            if (currentHandler != null)
            {
                foreach (EventHandler<Gizmo.Client.IdChangeEventArgs> handler in currentHandler.GetInvocationList())
                {
                    try
                    {
                        handler(this, args);
                    }
                    catch (Exception ex)
                    {
                        LogAddError("IdChange handler exception occoured.", ex, LogCategories.Failure);

                    }
                }
            }
        }
        /// <summary>
        /// Local subscribers receive activeProfile, but the forwarded notification carries only
        /// isEnabled and wasEnabled.
        /// </summary>
        private void RaiseSecurityChange(bool isEnabled,
            bool wasEnabled, bool activeProfile = false)
        {

            var args = new Gizmo.Client.SecurityStateArgs(isEnabled, wasEnabled, activeProfile);
            var currentHandler = this.SecurityStateChange;
            if (currentHandler != null)
            {
                foreach (EventHandler<Gizmo.Client.SecurityStateArgs> handler in currentHandler.GetInvocationList())
                {
                    try
                    {
                        handler(this, args);
                    }
                    catch (Exception ex)
                    {
                        LogAddError("SecurityStateChange handler exception occoured.", ex, LogCategories.Failure);

                    }
                }
            }
            EventNotifyOfAsync(ClientEventTypes.SECURITY_CHANGED, new SecurityStateArgs(isEnabled, wasEnabled));

        }


        private void RaiseMaintenanceModeChange(bool isEnabled)
        {
            Gizmo.Client.MaintenanceEventArgs args = new(isEnabled);
            var currentHandler = MaintenanceModeChange;
            if (currentHandler != null)
            {
                foreach (EventHandler<Gizmo.Client.MaintenanceEventArgs> handler in currentHandler.GetInvocationList())
                {
                    try
                    {
                        handler(this, args);
                    }
                    catch (Exception ex)
                    {
                        LogAddError("MaintenanceModeChanged handler exception occoured.", ex, LogCategories.Failure);
                    }
                }
            }
            // The forwarded notification uses SharedLib.MaintenanceEventArgs, a different type
            // from the args given to local handlers.
            EventNotifyOfAsync(ClientEventTypes.MAINTENANCE_CHANGED, new SharedLib.MaintenanceEventArgs(isEnabled));
        }


        /// <summary>
        /// Local handlers run first, then the new lock state is forwarded with a separate
        /// LockStateEventArgs instance.
        /// </summary>
        private void RaiseLockStateChage(bool isLocked)
        {
            Gizmo.Client.LockStateEventArgs args = new(isLocked);
            var currentHandler = this.LockStateChange;
            if (currentHandler != null)
            {
                foreach (EventHandler<Gizmo.Client.LockStateEventArgs> handler in currentHandler.GetInvocationList())
                {
                    try
                    {
                        handler(this, args);
                    }
                    catch (Exception ex)
                    {
                        LogAddError("LockStateChange handler exception occoured.", ex, LogCategories.Failure);
                    }
                }
            }
            EventNotifyOfAsync(ClientEventTypes.LOCK_STATE_CHANGED, new LockStateEventArgs(isLocked)); ;
        }


        #endregion
    }
}
