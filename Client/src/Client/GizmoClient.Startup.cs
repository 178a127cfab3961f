/*
 * Starts the client: it shows the splash screen, loads cached settings over the defaults, starts
 * the installed process, registry and file filter drivers, and turns on shell security. It then
 * reads a preferred server address from the registry and tries one connection before starting the
 * timers. State moves between the steps through shared members such as Settings.Connection,
 * IgnoreUdpRequests and _initializationOpLock. Most steps catch and log their own exceptions, so a
 * failure in one does not stop the rest of startup. A one-shot timer later falls back to offline
 * initialization if no server has initialized the client.
 */
using CyClone.Core;
using CyClone.Core.Common;
using Gizmo;
using Gizmo.Client;
using Client.Drivers;
using Gizmo.Client.Plugins;
using Gizmo.Client.UI.Services;
using Gizmo.Models;
using Gizmo.UI;
using GizmoShell;
using IntegrationLib;
using Microsoft.Extensions.Logging;
using Microsoft.Win32;
using NetLib;
using NetLib.Security.Authentication;
using PluginLib;
using SharedLib;
using SharedLib.Configuration;
using SharedLib.Notifications;
using callback.CBFSFilter;
using System;
using System.ComponentModel.Composition;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using MessageBox = System.Windows.MessageBox;

namespace Client
{
    /// <summary>
    /// Represents the Gizmo client instance. Facilitates communication with the Gizmo <see cref="Server"/>
    /// </summary>
    public sealed partial class GizmoClient : NetworkBase, IClient, IProcessMonitor, IClinetCompositionService, IGizmoClient, IImageService
    {
        private async Task OnStartup(string[] args)
        {
            // Records the working directory as it is at startup in an environment variable, for
            // code that reads the variable later.
            Environment.SetEnvironmentVariable("CUR_WORKING_DIRECTORY", Environment.CurrentDirectory);
            SplashViewModel.Show();
            try
            {
                // If Shell throws, the error is only logged and IsUserIdle keeps its previous
                // value.
                IsUserIdle = Shell.LastUserInput >= _userIdleTime;
            }
            catch (Exception e)
            {
                Logger.LogError(e, "Failed to determine system user idle state.");
            }
            // Joins the arguments with single spaces, e.g. ["-a", "b"] gives "-a b". An empty
            // array becomes one null element through DefaultIfEmpty, so InitialCommandLine is then
            // null.
            InitialCommandLine = args.DefaultIfEmpty().Aggregate((first, next)=> first + " " + next); ;

            // Defaults are applied first so that a cached settings file, if one loads, overrides
            // them.
            Settings.SetDefaults(false);

            if (
                ClientSettings.TryGetCacheSettingsFileName(out string settingsFileName) &&
                File.Exists(settingsFileName)
                )
            {
                try
                {
                    // The type pattern skips a null or mismatched result, so the defaults stay in
                    // effect.
                    if (SharedSettings.FromFile<ClientSettings>(settingsFileName) is ClientSettings settings)
                    {
                        SetSettings(settings, false);
                    }
                }
                catch (Exception e)
                {
                    Logger.LogError(e, "Cached Settings initialization failed.");
                }
            }
            RaiseActivityChange(ClientStartupActivity.SecurityInitialization);

            // The driver setup runs on a thread-pool thread and is awaited. Each driver has its
            // own try block, so one failing driver does not prevent the others from starting.
            await Task.Run(() =>
            {
                try
                {
                    if (CBHelperBase<Cbprocess>.DriverInstalled)
                    {
                        _cbProcess = new Cbprocess
                        {
                            RuntimeLicense = "CBFILTER_RUNTIME_LICENSE_PLACEHOLDER"
                        };
                        // The handlers are attached before filtering starts, so events raised once
                        // StartFilter runs reach them.
                        _cbProcess.OnProcessCreation += ProcessCreationEvent;
                        _cbProcess.OnProcessTermination += OnProcessTermination;
                        _cbProcess.Initialize("{db531ebb-5c4f-457a-bba0-33ef7f2171c0}");
                        _cbProcess.Config("EventsToFire=3");
                        _cbProcess.StartFilter(PROCESS_FILTER_CALLBACK_TIMEOUT);
                        _cbProcess.AddFilteredProcessById(-1, true);
                    }
                }
                catch (Exception e)
                {
                    Logger.LogCritical(e, "Failed to start client process filtering.");
                }
                try
                {
                    // The return value is ignored and only the out flag decides whether the
                    // registry filter is skipped.
                    ClientSettings.TryGetRegistryFilterSettings(out bool registryFilterDisabled);
                    if (!registryFilterDisabled && CBHelperBase<Cbregistry>.DriverInstalled)
                    {

                        _cbRegistry = new Cbregistry()
                        {
                            RuntimeLicense = "CBFILTER_RUNTIME_LICENSE_PLACEHOLDER"
                        };
                        _cbRegistry.OnBeforeOpenKey += RegistryOnBeforeOpenKey;
                        _cbRegistry.Initialize("{db531ebb-5c4f-457a-bba0-33ef7f2171c0}");
                        _cbRegistry.StartFilter(REGISTRY_FILTER_CALLBACK_TIMEOUT);
                        // Limits registry callbacks to keys matching the KProcessHacker* pattern,
                        // which RegistryOnBeforeOpenKey then handles.
                        _cbRegistry.AddFilterRule(
                            "HKEY_LOCAL_MACHINE\\SYSTEM\\CurrentControlSet\\Services\\KProcessHacker*",
                            0,
                            4L
                            );
                    }
                }
                catch (Exception e)
                {
                    Logger.LogCritical(e, "Failed to start client registry filtering.");
                }
                try
                {
                    // As with the registry filter, the file filter starts only if its setting does
                    // not disable it and its driver is installed. No handlers or rules are
                    // attached here.
                    ClientSettings.TryGetFileFilterSettings(out bool fileFilterDisabled);
                    if (!fileFilterDisabled && CBHelperBase<Cbfilter>.DriverInstalled)
                    {
                        _cbFilter = new Cbfilter
                        {
                            RuntimeLicense = "CBFILTER_RUNTIME_LICENSE_PLACEHOLDER"
                        };
                        _cbFilter.Initialize("{db531ebb-5c4f-457a-bba0-33ef7f2171c0}");
                        _cbFilter.StartFilter(FILE_FILTER_CALLBACK_TIMEOUT);
                    }
                }
                catch (Exception e)
                {
                    Logger.LogCritical(e, "Failed to start client file filtering.");
                }
            });

            try
            {
                // IsSecurityEnabled becomes true only if OnSecurityInitialize does not throw. An
                // exception also skips hiding the explorer windows and minimizing the other
                // windows.
                OnSecurityInitialize();
                IsSecurityEnabled = true;
                if (Shell.IsExploreTrayWindowCreated())
                {
                    Shell.TryHideExplorerWindows(true);
                }
                OnMinimizeNonClientWindows();
            }
            catch (Exception e)
            {
                Logger.LogCritical(e, "Security initialization failed.");
            }

            try
            {
                // The flag is cleared first and set again only after a usable address is found, so
                // any failure below leaves the connection uninitialized.
                Settings.Connection.IsInitialized = false;
                if (ClientSettings.TryGetRegistryConnectionSettings(
                    out string hostname,
                    out string port,
                    out int connectionType,
                    true))
                {
                    if (!String.IsNullOrWhiteSpace(hostname))
                    {
                        // The fallback port is used when the registry port is missing, not a
                        // number, or outside 1..65535. For example, "8080" gives 8080, while
                        // "70000" or "abc" give 44966.
                        int preferedPort = 44966;
                        if (!String.IsNullOrWhiteSpace(port) && Int32.TryParse(port, out int parsedPort))
                        {
                            if (parsedPort > 0 && parsedPort < 65536)
                            {
                                preferedPort = parsedPort;
                            }
                        }
                        IPAddress preferedIpAddress;
                        // A literal address of any family is used as it is. A host name is
                        // resolved by DNS and only its first IPv4 address is kept. If it has none,
                        // the address is null and the settings stay uninitialized. A DNS exception
                        // reaches the outer catch.
                        if (!IPAddress.TryParse(hostname, out preferedIpAddress))
                        {
                            RaiseActivityChange(ClientStartupActivity.ConfigurationInitialization);
                            var addresses = await Dns.GetHostAddressesAsync(hostname);
                            preferedIpAddress = addresses.Where(address => address.AddressFamily == AddressFamily.InterNetwork).FirstOrDefault();
                        }
                        if(preferedIpAddress != null)
                        {
                            Settings.Connection.IpAddress = preferedIpAddress.ToString();
                            Settings.Connection.Hostname = hostname;
                            Settings.Connection.ServerPort = preferedPort;
                            Settings.Connection.Type = connectionType;
                            Settings.Connection.IsInitialized = true;
                            Logger.LogTrace(
                                "Preferred connection settings found {preferedIpAddress}:{connectPort} in registry.",
                                preferedIpAddress,
                                preferedPort
                                );
                        }
                        else
                        {
                            Logger.LogTrace("No preferred connection settings found in registry.");
                        }
                    }
                }
                else
                {
                    Logger.LogTrace("No registry connection settings found.");
                }
            }
            catch (Exception e)
            {
                Logger.LogError(e, "Registry connection settings initialization failed.");
            }

            // UDP requests are ignored while the initial registry-based connection attempt runs.
            // They are accepted again once it finishes or is skipped, as long as no server is set.
            IgnoreUdpRequests = true;

            // The connection is awaited on the thread pool while UDP requests are still ignored.
            // If the network is unavailable, no attempt is made and the flag is cleared straight
            // after.
            Initialize();
            if (Settings.Connection.IsInitialized)
            {
                if (IsAvailable)
                {
                    Logger.LogInformation("Initiating initial connection attempt to {connection}", Settings.Connection);
                    RaiseActivityChange(ClientStartupActivity.InitialConnecting);
                    await Task.Run(() => Connect(false, false));
                }
                else
                {
                    Logger.LogInformation("Network unavailable, no initial connection initiated.");
                }
            }
            IgnoreUdpRequests = false;
            // Runs once. It disposes its own timer, and TryEnter makes it return without waiting
            // if another initialization holds the lock. If the client is already initialized it
            // does nothing. Otherwise, cached settings allow a local start with plugins. Without
            // them, connecting is suspended while the dialog is open, and Cancel stops the client
            // while OK allows connecting again.
            TimerCallback connectionTimeOutTimerCallback = new TimerCallback((sate) =>
            {
                _connectionTimeOutTimer?.Dispose();
                if (Monitor.TryEnter(_initializationOpLock))
                {
                    try
                    {
                        if (IsInitialized)
                        {
                            return;
                        }
                        if (Settings.IsInitialized)
                        {
                            LoadPlugins();
                            Logger.LogTrace("Executing local Ready.");
                            Ready();
                        }
                        else
                        {
                            AllowConnecting = false;
                            if (System.Windows.Forms.MessageBox.Show(new IWindowWrapper(SplashViewModel.WindowHandle), "No default Client configuration found.\nTo be able to continue a connection to the Server must be made at least once.\nPress ok to wait for server connection or cancel to terminate.", "Default Configuration", MessageBoxButtons.OKCancel, MessageBoxIcon.Warning) == DialogResult.Cancel)
                            {
                                Stop();
                            }
                            else
                            {
                                AllowConnecting = true;
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        Logger.LogCritical(e, "Eror durring client offline (no server connection) initialization.");
                    }
                    finally
                    {
                        Monitor.Exit(_initializationOpLock);
                    }
                }
            });
            // The timer fires once because the period is infinite. It waits 60 seconds when the
            // network is available, so the server has time to answer, and fires at once otherwise.
            // The callback does not read the state argument.
            _connectionTimeOutTimer = new System.Threading.Timer(
                connectionTimeOutTimerCallback,
                _connectionTimeOutTimer,
                IsAvailable ? 60000 : 0,
                Timeout.Infinite
                );

            // Polls user idle state starting immediately and then every 500 ms.
            _userIdleTimer = new System.Threading.Timer(OnUserIdleTimerCallBack, null, 0, 500);
        }
    }

    public partial class GizmoClient
    {
        /// <summary>
        /// Forwards to the three-argument overload, passing true as the third argument.
        /// </summary>
        public async Task<Gizmo.LoginResult> LoginAsync(string username, string password)
        {
           return await LoginAsync(username, password, true);
        }
    }
}
