using CoreLib;
using GizmoShell;
using Microsoft.Extensions.Logging;
using Microsoft.Win32;
using SharedLib;
using SharedLib.Commands;
using SharedLib.Configuration;
using SharedLib.Dispatcher;
using SharedLib.Management;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Win32API.Modules;

namespace Client
{
    public sealed partial class GizmoClient
    {
        /// <summary>
        /// The current user's Windows policies; the restrictions are values under this key.
        /// </summary>
        private const string SYSTEM_POLICIES_KEY = @"Software\Microsoft\Windows\CurrentVersion\Policies\System";
        private const string DISABLE_TASK_MANAGER_VALUE = "DisableTaskMgr";
        private const int SW_MINIMIZE = 6;

        private Window _lockWindow;
        private bool _lockTrayIcon;
        private bool _cursorDisabled;

        #region Login and the user

        public bool IsUserLoggedIn => _loginState == Gizmo.LoginState.LoggedIn;

        public bool IsUserLoggingIn => _loginState == Gizmo.LoginState.LoggingIn;

        public Gizmo.IUserProfile CurrentUser => _currentUserProfile;

        public bool IsCurrentUserIsGuest => CurrentUser?.IsGuest == true;

        /// <summary>
        /// Logs the user in on the server. On success the user's profile becomes the current user, the turn-off
        /// countdown stops, the user storage is created and, with <paramref name="processTasks"/>, the login tasks run.
        /// </summary>
        public async Task<Gizmo.LoginResult> LoginAsync(string username, string password, bool processTasks)
        {
            Dispatcher.ThrowIfInvalidDispatcher();

            SetLoginState(Gizmo.LoginState.LoggingIn, null);
            try
            {
                var op = Dispatcher.CreateSyncOperation(CommandType.UserManagement, UserOperations.Authorization_UserLogin, username, password);

                await op.StartAsync().ConfigureAwait(false);

                await op.WaitCompleteAsync().ConfigureAwait(false);

                var result = op.GetMessagePackResult<Gizmo.LoginResult>();
                if (result != Gizmo.LoginResult.Success)
                {
                    SetLoginState(Gizmo.LoginState.LoggedOut, null);
                    return result;
                }

                var userProfile = await UserProfileGetAsync().ConfigureAwait(false);
                SetLoginState(Gizmo.LoginState.LoggedIn, userProfile);
            }
            catch
            {
                SetLoginState(Gizmo.LoginState.LoggedOut, null);
                throw;
            }

            InitShutdownTimer();
            // The user storage needs the logged in state; a failure there leaves the user logged in without it.
            try
            {
                CreateUserStorage();
            }
            catch (Exception ex)
            {
                Logger.LogError(ex, "Failed to create user storage.");
            }
            if (processTasks)
                ProcessTasks(ActivationType.UserLogin);

            return Gizmo.LoginResult.Success;
        }

        /// <summary>
        /// Ends the current user's session on this host: the user's execution contexts and storage are removed and,
        /// with <paramref name="processTasks"/>, the logout tasks run; then the turn-off countdown starts again.
        /// </summary>
        internal void OnUserLogout(bool processTasks)
        {
            if (!IsUserLoggedIn)
                return;

            DestroyContexts();
            try
            {
                DeleteUserStorage();
            }
            catch (Exception ex)
            {
                Logger.LogError(ex, "Failed to delete user storage.");
            }
            if (processTasks)
                ProcessTasks(ActivationType.UserLogout);

            SetLoginState(Gizmo.LoginState.LoggedOut, null);
            InitShutdownTimer();
        }

        /// <summary>
        /// A user the server disables while logged in loses the session.
        /// </summary>
        private void OnEnterUserBan()
        {
            OnUserLogout(true);
        }

        private void SetLoginState(Gizmo.LoginState state, Gizmo.IUserProfile userProfile)
        {
            Gizmo.IUserProfile oldUserProfile;
            lock (_loginOpLock)
            {
                oldUserProfile = _currentUserProfile;
                _currentUserProfile = userProfile;
                _loginState = state;
            }
            if (oldUserProfile != userProfile)
                RaiseUserProfileChange(userProfile, oldUserProfile);
            RaiseLoginStateChange(this, new Gizmo.Client.UserLoginStateChangeEventArgs(userProfile, state));
        }

        /// <summary>
        /// The current user's home folder on the server, which the user storage maps as a drive.
        /// </summary>
        private string UserHomePathGet()
        {
            var op = Dispatcher.CreateSyncOperation(CommandType.UserDataOperation, UserOperations.UserHomePathGet);
            op.StartEx();
            op.WaitCompleteEx();
            return op.GetMessagePackResult<string>();
        }

        /// <summary>
        /// The server records the user's lock before the UI is told; both block, so the callers run them off the UI
        /// thread.
        /// </summary>
        private void OnEnterUserLock()
        {
            Dispatcher.ThrowIfInvalidDispatcher();
            var op = Dispatcher.CreateSyncOperation(CommandType.UserManagement, UserOperations.User_UserLockEnter);
            op.StartEx();
            op.WaitCompleteEx();
            RaiseUserLockChange(true);
        }

        private void OnExitUserLock()
        {
            Dispatcher.ThrowIfInvalidDispatcher();
            var op = Dispatcher.CreateSyncOperation(CommandType.UserManagement, UserOperations.User_UserLockExit);
            op.StartEx();
            op.WaitCompleteEx();
            RaiseUserLockChange(false);
        }

        #endregion

        #region Session lock and full screen

        public bool IsLocked
        {
            get => _isInputLocked;
            private set
            {
                if (_isInputLocked != value)
                {
                    SetProperty(ref _isInputLocked, value);
                    RaiseLockStateChage(value);
                }
            }
        }

        /// <summary>
        /// The host window the UI runs in.
        /// </summary>
        public Window LauncherWindow => _shellWindow;

        /// <summary>
        /// The full-screen window that covers the desktop while the session is locked, null when it is not; UI
        /// windows it owns stay above it.
        /// </summary>
        public Window ContainerWindow => _lockWindow;

        public OSPlatform OSPlatform { get; } = new[] { OSPlatform.Windows, OSPlatform.Linux, OSPlatform.OSX, OSPlatform.FreeBSD }.FirstOrDefault(RuntimeInformation.IsOSPlatform);

        /// <summary>
        /// Hides the mouse cursor over every window of the client. Set on the UI thread.
        /// </summary>
        public bool CursorDisabled
        {
            get => _cursorDisabled;
            set
            {
                SetProperty(ref _cursorDisabled, value);
                Mouse.OverrideCursor = value ? Cursors.None : null;
            }
        }

        /// <summary>
        /// Locks the session: a full-screen window over the desktop shows the lock message. Runs on the UI thread.
        /// </summary>
        private SessionLockResult EnterLock(SessionLockReason reason, string message, bool trayIcon)
        {
            try
            {
                _lockWindow = new Window
                {
                    WindowStyle = WindowStyle.None,
                    ResizeMode = ResizeMode.NoResize,
                    WindowState = WindowState.Maximized,
                    ShowInTaskbar = false,
                    Topmost = true,
                    Background = Brushes.Black,
                    Content = new TextBlock
                    {
                        Foreground = Brushes.White,
                        FontSize = 24,
                        TextWrapping = TextWrapping.Wrap,
                        HorizontalAlignment = HorizontalAlignment.Center,
                        VerticalAlignment = VerticalAlignment.Center
                    }
                };
                _lockWindow.Show();
                UpdateLockInfo(message, reason, trayIcon);
                IsLocked = true;
                return new SessionLockResult(ResultStatus.Ok);
            }
            catch (Exception ex)
            {
                LogAddError(nameof(EnterLock), ex, LogCategories.Error);
                _lockWindow?.Close();
                _lockWindow = null;
                return new SessionLockResult(ResultStatus.Fail, ex);
            }
        }

        /// <summary>
        /// Runs on the UI thread. The tray icon is hidden again only if the lock showed it.
        /// </summary>
        private SessionLockResult ExitLock()
        {
            try
            {
                if (_lockWindow is not null)
                {
                    // Closing an owner closes the windows it owns, so they are let go first.
                    foreach (var ownedWindow in _lockWindow.OwnedWindows.OfType<Window>().ToList())
                        ownedWindow.Owner = null;
                    _lockWindow.Close();
                    _lockWindow = null;
                }
                UpdateLockTrayIcon(false);
                IsLocked = false;
                return new SessionLockResult(ResultStatus.Ok);
            }
            catch (Exception ex)
            {
                LogAddError(nameof(ExitLock), ex, LogCategories.Error);
                return new SessionLockResult(ResultStatus.Fail, ex);
            }
        }

        private void UpdateLockInfo(string message, SessionLockReason reason, bool trayIcon)
        {
            if (_lockWindow?.Content is TextBlock lockMessage)
                lockMessage.Text = message ?? string.Empty;
            UpdateLockTrayIcon(trayIcon);
            Logger.LogTrace("Session lock info updated, reason {reason}.", reason);
        }

        private void UpdateLockTrayIcon(bool trayIcon)
        {
            if (_lockTrayIcon != trayIcon)
            {
                SetIconVisible(trayIcon);
                _lockTrayIcon = trayIcon;
            }
        }

        /// <summary>
        /// The lock message shows only while no UI window has entered the screen over the lock.
        /// </summary>
        private void UpdateScreenInfo(SessionScreenStatus status, bool isFullscreen)
        {
            if (_lockWindow?.Content is TextBlock lockMessage)
                lockMessage.Visibility = status == SessionScreenStatus.Enter ? Visibility.Hidden : Visibility.Visible;
            Logger.LogTrace("Session screen {status}, full screen {isFullscreen}.", status, isFullscreen);
        }

        /// <summary>
        /// Locks the session with the given end-session message; the client does not unlock it again.
        /// </summary>
        private void OnSessionLock(string lockMessage)
        {
            Application.Dispatcher.Invoke(() =>
            {
                if (IsLocked)
                    UpdateLockInfo(lockMessage, SessionLockReason.EndSession, false);
                else
                    EnterLock(SessionLockReason.EndSession, lockMessage, false);
            });
        }

        #endregion

        #region Hooks

        public CoreLib.Hooking.KeyboardHook KeyBoardHook => _keyboardHook;

        public CoreLib.Hooking.MouseLowLevelHook MouseHook => _mouseHook;

        public CoreLib.Hooking.ShellHook ShellHook => _shellHook;

        #endregion

        #region Security

        public bool IsSecurityEnabled
        {
            get => _isSecurityEnabled;
            private set
            {
                var wasEnabled = _isSecurityEnabled;
                if (wasEnabled != value)
                {
                    SetProperty(ref _isSecurityEnabled, value);
                    RaiseSecurityChange(value, wasEnabled, CurrentSecurityProfile != null);
                }
            }
        }

        /// <summary>
        /// The current user's Windows policy value that disables Task Manager; it is only ever set while security is
        /// enabled.
        /// </summary>
        public bool TaskManagerDisabled
        {
            get => _taskManagerDisabled;
            private set
            {
                SetProperty(ref _taskManagerDisabled, value);
                using var key = Registry.CurrentUser.CreateSubKey(SYSTEM_POLICIES_KEY);
                if (value && IsSecurityEnabled)
                    key.SetValue(DISABLE_TASK_MANAGER_VALUE, 1, RegistryValueKind.DWord);
                else
                    key.DeleteValue(DISABLE_TASK_MANAGER_VALUE, false);
            }
        }

        /// <summary>
        /// The restrictions are the current user's Windows policy values, so the policy key has to be writable.
        /// Returns the error message when it is not, otherwise an empty string.
        /// </summary>
        private string InitializeRestrictions()
        {
            try
            {
                using (Registry.CurrentUser.CreateSubKey(SYSTEM_POLICIES_KEY, true)) { }
                _restrictions = new List<IRestriction>();
                return string.Empty;
            }
            catch (Exception ex)
            {
                Logger.LogCritical(ex, "Restrictions initialization failed.");
                return $"Restrictions could not be initialized. {ex.Message}";
            }
        }

        /// <summary>
        /// Installs the input and shell hooks that plugins reach through <see cref="IClient"/>.
        /// </summary>
        private void OnSecurityInitialize()
        {
            lock (_securityOpLock)
            {
                _keyboardHook ??= new CoreLib.Hooking.KeyboardHook();
                _keyboardHook.Install();
                _mouseHook ??= new CoreLib.Hooking.MouseLowLevelHook();
                _mouseHook.Install();
                _shellHook ??= new CoreLib.Hooking.ShellHook();
                _shellHook.Install();
            }
        }

        /// <summary>
        /// Removes the restrictions with security disabled and uninstalls the hooks.
        /// </summary>
        private void OnSecurityDeinitialize()
        {
            lock (_securityOpLock)
            {
                DeactivateSecurityProfile(false, false);
                _keyboardHook?.Uninstall();
                _mouseHook?.Uninstall();
                _shellHook?.Uninstall();
            }
        }

        /// <summary>
        /// Sets security to <paramref name="isSecurityEnabled"/>; when enabled, the current security profile's policies
        /// are the restrictions in force. With <paramref name="withDialog"/> a failure is also shown to the user.
        /// </summary>
        internal void ActivateSecurityProfile(bool isSecurityEnabled, bool withDialog)
        {
            lock (_securityOpLock)
            {
                try
                {
                    IsSecurityEnabled = isSecurityEnabled;
                    _restrictions.Clear();
                    if (isSecurityEnabled && CurrentSecurityProfile != null)
                        _restrictions.AddRange(CurrentSecurityProfile.Policies);
                    TaskManagerDisabled = _restrictions.OfType<ISecurityPolicy>().Any(policy => policy.Type == SecurityPolicyType.TaskManager);
                }
                catch (Exception ex)
                {
                    OnSecurityProfileError("Security profile activation failed.", ex, withDialog);
                }
            }
        }

        /// <summary>
        /// Removes the restrictions in force, then sets security to <paramref name="isSecurityEnabled"/>. With
        /// <paramref name="withDialog"/> a failure is also shown to the user.
        /// </summary>
        internal void DeactivateSecurityProfile(bool isSecurityEnabled, bool withDialog)
        {
            lock (_securityOpLock)
            {
                try
                {
                    _restrictions?.Clear();
                    TaskManagerDisabled = false;
                    IsSecurityEnabled = isSecurityEnabled;
                }
                catch (Exception ex)
                {
                    OnSecurityProfileError("Security profile deactivation failed.", ex, withDialog);
                }
            }
        }

        private void OnSecurityProfileError(string message, Exception ex, bool withDialog)
        {
            LogAddError(message, ex, LogCategories.Error);
            if (withDialog)
                System.Windows.Forms.MessageBox.Show($"{message}\n{ex.Message}", "Security", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
        }

        /// <summary>
        /// The configuration of the host group this host belongs to, from the server.
        /// </summary>
        private GroupConfiguration GetGroupConfiguration()
        {
            Dispatcher.ThrowIfInvalidDispatcher();
            var op = Dispatcher.CreateSyncOperation(CommandType.UserDataOperation, UserOperations.GroupConfigurationGet);
            op.StartEx();
            op.WaitCompleteEx();
            return op.GetMessagePackResult<GroupConfiguration>();
        }

        /// <summary>
        /// Restarts the turn-off countdown: with no user logged in, not in maintenance and a turn-off time set, the
        /// host shuts down when that many minutes have passed; otherwise the countdown stops.
        /// </summary>
        private void InitShutdownTimer()
        {
            lock (_shutdownTimerLock)
            {
                _shutdownTimer?.Dispose();
                _shutdownTimer = null;
                var turnOffTimeOut = Settings.TurnOffTimeOut;
                if (turnOffTimeOut > 0 && !IsUserLoggedIn && !IsInMaintenance)
                    _shutdownTimer = new System.Threading.Timer(OnShutdownTimerCallBack, null, TimeSpan.FromMinutes(turnOffTimeOut), Timeout.InfiniteTimeSpan);
            }
        }

        private void OnShutdownTimerCallBack(object? state)
        {
            if (!IsUserLoggedIn && !IsInMaintenance)
                SetPowerState(PowerStates.Shutdown);
        }

        /// <summary>
        /// Leaves maintenance: security and the current profile's restrictions are in force again, and the turn-off
        /// countdown restarts.
        /// </summary>
        private Task DisableMaintenanceAsync()
        {
            return Task.Run(() =>
            {
                lock (_maintenanceOpLock)
                {
                    if (!IsInMaintenance)
                        return;

                    IsInMaintenance = false;
                    ActivateSecurityProfile(true, withDialog: true);
                    InitShutdownTimer();
                }
            });
        }

        /// <summary>
        /// Minimizes every visible top-level window of other processes; the desktop window is left as it is.
        /// </summary>
        private void OnMinimizeNonClientWindows()
        {
            var desktopWindow = User32.GetShellWindow();
            foreach (var handle in WindowEnumerator.ListVisibleHandles())
            {
                if (handle != desktopWindow && Shell.GetWindowProcessId(handle) != ClientProcessId)
                    User32.ShowWindow(handle, SW_MINIMIZE);
            }
        }

        #endregion
    }
}
