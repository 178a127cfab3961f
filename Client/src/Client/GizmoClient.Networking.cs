/*
 * Mounts a per-user drive and points special folders into it, and keeps a connection to the server
 * alive. CreateUserStorage adds a writable mapping for the user's home path through MappingManager
 * and redirects the configured folders under its mount point; DeleteUserStorage removes that
 * mapping and restores every known folder. OnInitialize opens a UDP listener on
 * AUTO_DISCOVERY_PORT and starts a five-second ConnectionTimer, and either a valid
 * ConnectionSettings datagram or a timer tick calls Connect, which builds a TCP or WebSocket
 * connection, attaches it to the Dispatcher and starts receiving. Connection work is serialized on
 * NET_OP_LOCK. A lost stream connection starts a timer that logs the current user out after
 * PendingSessionTimeout seconds, and a successful Connect cancels it.
 */
using System.ComponentModel.Composition;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Runtime.Versioning;
using System.Timers;
using Client.Extensions;
using Client.Utilities;
using CoreLib;
using CyClone.Core;
using Gizmo.Client.UI.Services;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using NetLib;
using SharedLib;
using SharedLib.Configuration;
using SharedLib.Converters;
using SharedLib.Dispatcher;
using TransformLib;
using Win32API.Modules;

namespace Client;

public sealed partial class GizmoClient : NetworkBase, IClient,
    IProcessMonitor,
    IClinetCompositionService, Gizmo.Client.IGizmoClient, Gizmo.Client.IImageService
{
    /// <summary>
    /// Mounts the logged-in user's home path as a writable drive at the configured letter and size,
    /// then redirects the configured special folders into it. A logged-out state throws. A guest
    /// user, disabled storage or a group opt-out returns without mapping anything. Because the
    /// setting is compared with != true, a null Settings also counts as disabled.
    /// </summary>
    public void CreateUserStorage()
    {
        if (!IsUserLoggedIn)
        {
            throw new ArgumentException("Cannot create user storage. No user logged in.", nameof(IsUserLoggedIn));
        }

        if (CurrentUser?.IsGuest ?? false)
        {
            return;
        }
        if (Settings?.IsPersonalStorageEnabled != true)
        {
            return;
        }
        if (GroupConfiguration?.PersonalStorageDisabled ?? false)
        {
            return;
        }

        // Checked only after the opt-out tests, so a guest or disabled storage returns before the
        // dispatcher or driver requirement is enforced.
        Dispatcher.ThrowIfInvalidDispatcher();

        // Without the virtual file system driver, the mapping below cannot be added, so this
        // throws instead of returning quietly.
        if (!Drivers.FileSystem.DriverInstalled)
        {
            throw new ArgumentException("Cannot create user storage. Virtual file system dirvers not installed/initialized.", nameof(Drivers.FileSystem.DriverInstalled));
        }

        var userHomePath = UserHomePathGet();
        // VolumeSize casts PersonalStorageSize to long. The mount point is the drive letter that
        // the folders are later redirected under.
        var mapping = new MappingsConfiguration
        {
            MountPoint = Settings.PersonalStorageDriveLetter,
            Label = _localizationService.GetString("GIZ_PERSONAL_STORAGE_LABEL"),
            SourcePath = userHomePath,
            ReadOnly = false,
            VolumeSize = (long)Settings.PersonalStorageSize,
        };

        MappingManager.Add(mapping);

        // Remembered so that DeleteUserStorage can remove this exact mapping and ProcessMappings
        // can hand it to MappingManager.Clear.
        PersonalDriveConfiguration = mapping;

        // The full path of the mount point is the base under which each redirected folder keeps
        // its current leaf name.
        RedirectSpecialFoldersPaths(Settings.RedirectedFolders, Path.GetFullPath(mapping.MountPoint));
    }

    /// <summary>
    /// Reverses CreateUserStorage. It removes the remembered personal mapping when there is one,
    /// then restores every known folder type, not only those that were redirected. Any exception
    /// still reaches the caller.
    /// </summary>
    public void DeleteUserStorage()
    {
        try
        {
            Logger.LogTrace("Deleting user storage.");

            if (PersonalDriveConfiguration != null)
            {
                MappingManager.Remove(PersonalDriveConfiguration);
            }
            // Runs even when no personal mapping exists, so folders are reset on every call.
            RestoreSpecailFoldersPaths(KnownFolderTypes.All);
        }
        catch
        {
            throw;
        }
        finally
        {
            // Cleared in finally, so a failed removal still forgets the mapping before the
            // exception propagates.
            PersonalDriveConfiguration = null;
        }
    }

    /// <summary>
    /// Rebuilds the drive mappings from mapList. First MappingManager.Clear is called with the
    /// personal mapping, or with an empty sequence when there is none, and then each entry is
    /// added. A null list becomes empty, so only the clear happens. Each add has its own try, so
    /// one bad mapping is logged and the rest are still added.
    /// </summary>
    private void ProcessMappings(IEnumerable<IMappingsConfiguration>? mapList)
    {
        mapList ??= Enumerable.Empty<IMappingsConfiguration>();

        var personalMap = PersonalDriveConfiguration == null ?
            Enumerable.Empty<IMappingsConfiguration>() :
            new List<IMappingsConfiguration> { PersonalDriveConfiguration };

        try
        {
            MappingManager.Clear(personalMap);
        }
        catch (Exception ex)
        {
            // A failed clear is only logged, and the new mappings are still added after it.
            LogAddError("Failed clearing mappings.", GetSerializableExcetpion(ex), LogCategories.Files);
        }

        foreach (var mapping in mapList)
        {
            try
            {
                MappingManager.Add(mapping);
            }
            catch (Exception ex)
            {
                LogAddError("Error occoured durring drive mapping processing", GetSerializableExcetpion(ex), LogCategories.Files);
            }
        }
    }

    /// <summary>
    /// Returns ex unchanged if Transformation.Serialize accepts it. Otherwise it returns a plain
    /// Exception that carries only the message, dropping the type, stack trace and inner
    /// exceptions. The serialized output is discarded, because the call only tests whether
    /// serialization works. Callers pass the result to LogAddError.
    /// </summary>
    private Exception GetSerializableExcetpion(Exception ex)
    {
        if (ex == null)
        {
            throw new ArgumentNullException(nameof(ex));
        }

        try
        {
            Transformation.Serialize(ex);
            return ex;
        }
        catch
        {
        }

        return new Exception(ex.Message);
    }

    /// <summary>
    /// Resets each flag in folderTypes one at a time, so a failure is logged without stopping the
    /// rest. On OS major version 6 and above the folder is addressed by its GUID value. Below that
    /// it is addressed by its Environment.SpecialFolder value, and cyPath.RedirectSpecialFolder is
    /// called with a null path in both cases.
    /// </summary>
    private void RestoreSpecailFoldersPaths(KnownFolderTypes folderTypes = KnownFolderTypes.All)
    {
        foreach (var folderType in folderTypes.GetIndividualFlags())
        {
            try
            {
                var guidValue = folderType.GetGuidValue();
                if (Environment.OSVersion.Version.Major >= 6)
                {
                    cyPath.RedirectSpecialFolder(guidValue, null, true);
                }
                else
                {
                    var specialFolderValue = folderType.GetSpecialFolderValue();
                    // Folder types whose SpecialFolder value equals this sentinel are skipped on
                    // systems below major version 6.
                    if (specialFolderValue != (Environment.SpecialFolder)ushort.MaxValue)
                    {
                        cyPath.RedirectSpecialFolder(specialFolderValue, null, true);
                    }
                }
            }
            catch (Exception ex)
            {
                LogAddError($"Default Folder redirection failed {folderType}.", ex, LogCategories.User);
            }
            finally
            {
                // SHFlushSFCache flushes the shell's special-folder cache after every attempt,
                // whether it succeeded or failed.
                Shell32.SHFlushSFCache();
            }
        }
    }

    /// <summary>
    /// Moves each flagged folder under basePath, keeping the folder's current leaf name. Example:
    /// if the current path ends in Music and basePath is P:\, the folder is set to P:\Music. Each
    /// folder has its own try, so one failure does not stop the others.
    /// </summary>
    private void RedirectSpecialFoldersPaths(KnownFolderTypes folderTypes, string basePath)
    {
        foreach (var folderType in folderTypes.GetIndividualFlags())
        {
            try
            {
                string? osPath = string.Empty,
                        folderName = string.Empty,
                        redirectedPath = string.Empty;
                var guidValue = folderType.GetGuidValue();
                var specialFolderValue = folderType.GetSpecialFolderValue();

                if (Environment.OSVersion.Version.Major >= 6)
                {
                    osPath = cyPath.GetSpecialFolderPath(guidValue);
                }
                else
                {
                    if (specialFolderValue != (Environment.SpecialFolder)ushort.MaxValue)
                    {
                        osPath = cyPath.GetSpecialFolderPath(specialFolderValue);
                    }
                    else
                    {
                        // continue inside try still runs the finally block, so the cache is
                        // flushed for skipped folders too.
                        continue;
                    }
                }

                // Based on the folder's current OS path, so an already-redirected folder keeps its
                // existing leaf name.
                folderName = Path.GetFileName(osPath);

                redirectedPath = Path.Combine(basePath, folderName!);

                if (Environment.OSVersion.Version.Major >= 6)
                {
                    cyPath.SetSpecialFolderPath(guidValue, redirectedPath);

                    // If the new location does not exist yet, fetching the path with
                    // KF_FLAG_CREATE | KF_FLAG_INIT asks the shell to create and initialize it.
                    if (!Directory.Exists(redirectedPath))
                    {
                        cyPath.GetSpecialFolderPath(guidValue, Win32API.Headers.Shell32.Enumerations.KF_FLAG.KF_FLAG_CREATE | Win32API.Headers.Shell32.Enumerations.KF_FLAG.KF_FLAG_INIT);
                    }
                }
                else
                {
                    cyPath.SetSpecialFolderPath(specialFolderValue, redirectedPath);

                    if (!Directory.Exists(redirectedPath))
                    {
                        // On systems below major version 6, the missing directory is created with
                        // Directory.CreateDirectory instead.
                        Directory.CreateDirectory(redirectedPath);
                    }
                }
            }
            catch (Exception ex)
            {
                // Only this folder is skipped, and the loop continues with the next flag.
                LogAddError($"Folder redirection failed.", ex, LogCategories.User);
            }
            finally
            {
                Shell32.SHFlushSFCache();
            }
        }
    }
    #region Public Properties

    /// <summary>
    /// Created lazily with a double-checked lock on NET_OP_LOCK, so concurrent first reads still
    /// produce one ClientDispatcher with one exception handler attached.
    /// </summary>
    public ClientDispatcher Dispatcher
    {
        get
        {
            if (_dispatcher == null)
            {
                lock (NET_OP_LOCK)
                {
                    if (_dispatcher == null)
                    {
                        _dispatcher = new ClientDispatcher();
                        _dispatcher.DispatcherException += OnDispatcherException;
                    }
                }
            }
            return _dispatcher;
        }
    }

    /// <summary>
    /// Each set raises a connection state change that carries both flags, so listeners always
    /// receive IsConnected and IsConnecting together.
    /// </summary>
    public bool IsConnecting
    {
        get => _isConnecting;
        private set
        {
            SetProperty(ref _isConnecting, value);
            RaiseConnectionStateChnage(new Gizmo.Client.ConnectionStateEventArgs { IsConnected = IsConnected, IsConnecting = IsConnecting });
        }
    }

    public bool IsConnected
    {
        get => _isConnected;
        private set
        {
            SetProperty(ref _isConnected, value);
            RaiseConnectionStateChnage(new Gizmo.Client.ConnectionStateEventArgs { IsConnected = IsConnected, IsConnecting = IsConnecting });
        }
    }

    /// <summary>
    /// When true, OnConnectionReceived drops every discovery datagram.
    /// </summary>
    private bool IgnoreUdpRequests { get; set; }
    #endregion

    /// <summary>
    /// Opens the server connection from Settings.Connection while holding NET_OP_LOCK. It closes
    /// any old stream, detaches the dispatcher, builds a TCP socket or WebSocket, connects,
    /// attaches the result to the dispatcher and starts receiving. It returns early on invalid
    /// settings, while already connecting, or when AllowConnecting is false. Errors are logged, not
    /// thrown. Callers in this file already hold NET_OP_LOCK, and C# locks are reentrant on the
    /// same thread, so the inner lock does not block them.
    /// </summary>
    private void Connect(bool saveSettings = false, bool randomDelay = false)
    {
        lock (NET_OP_LOCK)
        {
            var connection = Settings.Connection;
            if (connection == null || !connection.IsValid)
            {
                Logger.LogWarning("Connection settings are null or invalid.");
                return;
            }
            if (IsConnecting || !AllowConnecting)
            {
                Logger.LogWarning("Connection not possible due to conditions.");
                return;
            }

            try
            {
                Logger.LogTrace("Starting connection.");
                IsConnecting = true;
                if (randomDelay)
                {
                    // Sleeps for a random span from WINDOW_POSTION_LOCK_WAIT_SPAN up to, but not
                    // including, 10000 ms. The lock is held during the sleep, so timer ticks and
                    // datagrams that use TryEnter are skipped meanwhile rather than queued.
                    Thread.Sleep(new Random().Next(WINDOW_POSTION_LOCK_WAIT_SPAN, 10000));
                }
                // Close Previous Connection
                {
                    try
                    {
                        Logger.LogTrace("Closing existing connection.");
                        // Only a connected stream is shut down and closed. A failure here is
                        // logged, so the new attempt still goes ahead.
                        if (StreamConnection.IsConnected)
                        {
                            StreamConnection.ShutDown();
                            StreamConnection.Close();
                        }
                    }
                    catch (Exception ex)
                    {
                        Logger.LogError(ex, "Error closing existing connection.");
                    }
                }

                // Leaves the dispatcher without a connection until AttachConnection below
                // succeeds.
                Dispatcher.DetachCurrent();

                IConnection? connectorStream = null;
                var uri = new UriBuilder
                {
                    Port = connection.ServerPort,
                    Host = connection.Hostname
                };

                if (connection.Type == ConnectionType.Tcp)
                {
                    uri.Scheme = "tcp";
                    // NoDelay turns off Nagle batching on the socket, and keep-alive is enabled on
                    // the connection.
                    connectorStream = new SocketConnection()
                    {
                        NoDelay = true,
                        IsChunkingEnabled = true,
                        KeepAliveInterval = 1000,
                        KeepAliveTimeOut = 3000,
                        KeepAlive = true,
                    };
                }
                else if (connection.Type == ConnectionType.Web || connection.Type == ConnectionType.WebSecure)
                {
                    var client = new ClientWebSocketConnection();
                    // Adds a Connection-Type: Client header to the WebSocket request. The path is
                    // fixed to /ws/client, and the scheme follows the secure flag.
                    client.SetRequestHeader("Connection-Type", "Client");

                    uri.Path = "/ws/client";
                    uri.Scheme = connection.Type == ConnectionType.WebSecure ? "wss" : "ws";

                    connectorStream = client;
                }

                var endpoint = connection.Endpoint;
                var serverUri = uri.Uri;

                Logger.LogTrace("Initiating connection to {serverUri}.", serverUri);
                connectorStream.Connect(serverUri);
                // IsConnected is raised as soon as Connect returns, before the dispatcher is
                // attached or receiving starts.
                IsConnected = true;
                StreamConnection = connectorStream;

                Dispatcher.AttachConnection(connectorStream);

                if (saveSettings)
                {
                    // Of the callers shown, only the discovery handler passes true, which writes
                    // the announced address and port to the registry.
                    ClientSettings.TrySetRegistryConnectionSettings(endpoint!.Address.ToString(), endpoint.Port);
                }
                Logger.LogTrace("Connection initiated to {serverUri}.", serverUri);

                Logger.LogTrace("Starting reception from {serverUri}.", serverUri);
                StreamConnection.Receive();

                // A successful connect cancels any pending logout countdown that a disconnect
                // started.
                StopUserDisconnectTimer();
                Logger.LogTrace("Started reception from {serverUri}.", serverUri);
            }
            catch (Exception ex)
            {
                Logger.LogError(ex, "Error initiating connection.");
            }
            finally
            {
                // Reset on every path, so a failed attempt leaves the next timer tick free to try
                // again.
                IsConnecting = false;
            }
        }
    }

    /// <summary>
    /// Subscribes to the stream connection's disconnect and error events.
    /// OnNetworkConnectionChanged detaches before attaching, and removing an unsubscribed handler
    /// does nothing in C#, so repeated calls keep a single subscription.
    /// </summary>
    private void AttchHandlers()
    {
        lock (NET_OP_LOCK)
        {
            StreamConnection.EndpointDisconnected += OnStreamConnectionEndpointDisconnected;
            StreamConnection.Exception += OnStreamConnectionException;
        }
    }

    private void DetachHandlers()
    {
        lock (NET_OP_LOCK)
        {
            StreamConnection.EndpointDisconnected -= OnStreamConnectionEndpointDisconnected;
            StreamConnection.Exception -= OnStreamConnectionException;
        }
    }

    /// <summary>
    /// Subscribes the datagram receive and error handlers to the given connection.
    /// DetachUDPServerHandlers below undoes this.
    /// </summary>
    private void AttachUDPServerHandlers(IConnection connection)
    {
        lock (NET_OP_LOCK)
        {
            connection.Received += OnConnectionReceived;
            connection.Exception += OnConnectionException;
        }
    }
    private void DetachUDPServerHandlers(IConnection connection)
    {
        lock (NET_OP_LOCK)
        {
            connection.Received -= OnConnectionReceived;
            connection.Exception -= OnConnectionException;
        }
    }


    /// <summary>
    /// Routes the change by socket type. A stream socket re-subscribes the handlers on
    /// StreamConnection. A datagram socket moves the receive and error handlers from the old
    /// connection to the new one. Connections that are not ISocketConnection are ignored here.
    /// </summary>
    protected override void OnNetworkConnectionChanged(IConnection oldConnection, IConnection newConnection)
    {
        try
        {
            if (newConnection is ISocketConnection sc)
            {
                if (sc.Socket.SocketType == SocketType.Stream)
                {
                    DetachHandlers();
                    AttchHandlers();
                }
                else if (sc.Socket.SocketType == SocketType.Dgram)
                {
                    if (oldConnection != null)
                    {
                        DetachUDPServerHandlers(oldConnection);
                    }
                    if (newConnection != null)
                    {
                        AttachUDPServerHandlers(newConnection);
                    }
                }
            }
        }
        catch (Exception ex)
        {
            Logger.LogError(ex, "Error processing network connection change event.");
        }
    }
    /// <summary>
    /// Tears the network layer down when the network goes away and brings it up when it returns.
    /// The IsNetworkInitialized checks keep each transition from running twice.
    /// </summary>
    protected override void OnNetworkAvailabilityChanged(object? sender, NetworkAvailabilityEventArgs e)
    {
        try
        {
            Logger.LogTrace("Network availability changed. IsAvailable={IsAvailable}.", e.IsAvailable);
            if (!e.IsAvailable)
            {
                if (IsNetworkInitialized)
                {
                    Deinitialize();
                }
            }
            else
            {
                if (!IsNetworkInitialized)
                {
                    Initialize();
                }
            }
        }
        catch (Exception ex)
        {
            Logger.LogError(ex, "Error processing network availability change event.");
        }
    }

    /// <summary>
    /// Adds firewall exceptions, opens the UDP discovery listener and starts the reconnect timer.
    /// Firewall errors are logged, and initialization continues after them. Any later failure is
    /// logged and returns false.
    /// </summary>
    protected override bool OnInitialize()
    {
        try
        {
            Logger.LogTrace("Network initialization started.");
            try
            {
                // Runs only when the private or public profile is on. The process exception and
                // the inbound UDP rule for AUTO_DISCOVERY_PORT are each added only if missing, so
                // repeated initialization does not add duplicates.
                if (FireWall.IsProfileEnabled(FireWall.NET_FW_PROFILE2_PRIVATE) ||
                    FireWall.IsProfileEnabled(FireWall.NET_FW_PROFILE2_PUBLIC))
                {
                    Logger.LogTrace("Disabling firewall.");
                    if (!FireWall.IsCurrentAdded())
                    {
                        FireWall.AddCurrentToExceptions();
                    }
                    if (!FireWall.IsPortAllowed(AUTO_DISCOVERY_PORT, FireWall.NET_FW_IP_PROTOCOL_UDP))
                    {
                        FireWall.AddRule(AUTO_DISCOVERY_PORT, FireWall.NET_FW_IP_PROTOCOL_UDP, FireWall.NET_FW_RULE_DIR_IN, "Gizmo Server Auto-Discovery", true);
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.LogError(ex, "Error disabling firewall.");
            }

            // The listener is created and bound only when IsAvailable is true.
            if (IsAvailable)
            {
                var udpServer = new SocketConnection(System.Net.Sockets.AddressFamily.InterNetwork, System.Net.Sockets.SocketType.Dgram, System.Net.Sockets.ProtocolType.Udp);
                udpServer.Socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.IpTimeToLive, true);
                // Binding to IPAddress.Any receives datagrams arriving on any IPv4 interface at
                // the discovery port.
                udpServer.Bind(System.Net.IPAddress.Any, AUTO_DISCOVERY_PORT);

                udpServer.Receive();

                DataGramConnection = udpServer;
            }

            // Fires every 5000 ms until disabled. Each tick may call Connect when settings are
            // initialized and no stream is up.
            ConnectionTimer.AutoReset = true;
            ConnectionTimer.Interval = 5 * 1000;
            ConnectionTimer.Elapsed += OnConnectionTimerTick;
            ConnectionTimer.Enabled = true;

            return true;
        }
        catch (Exception ex)
        {
            Logger.LogError(ex, "Network initialization failed.");
            return false;
        }
    }

    /// <summary>
    /// Disables the timer first, so no tick can start a reconnect while the sockets close. The UDP
    /// listener and the stream connection are then shut down, each in its own try, so a failure in
    /// one does not skip the other.
    /// </summary>
    protected override bool OnDeinitialize()
    {
        try
        {
            Logger.LogTrace("Network de-initialization started.");
            ConnectionTimer.Enabled = false;
            ConnectionTimer.Elapsed -= OnConnectionTimerTick;
            DetachUDPServerHandlers(DataGramConnection);
            try
            {
                DataGramConnection.ShutDown();
                DataGramConnection.Close();
            }
            catch (Exception ex)
            {
                Logger.LogError(ex, "Datagram Connection de-initialization failed.");
            }
            try
            {
                StreamConnection.ShutDown();
                StreamConnection.Close();
            }
            catch (Exception ex)
            {
                Logger.LogError(ex, "Stream Connection de-initialization failed.");
            }
            return true;
        }
        catch (Exception ex)
        {
            Logger.LogError(ex, "Network de-initialization failed.");
            return false;
        }
    }

    private void OnDispatcherException(object? sender, SharedLib.Dispatcher.DispatcherExceptionEventArgs args)
    {
        Logger.LogError(args.Exception, "Client dispatcher exception.");
    }

    /// <summary>
    /// Marks the client disconnected, detaches the dispatcher from this connection and starts the
    /// logout countdown. Socket.RemoteEndPoint throws ObjectDisposedException once the socket is
    /// disposed, and that case is caught only to log an unknown endpoint.
    /// </summary>
    private void OnStreamConnectionEndpointDisconnected(object? sender, ConnectDisconnectEventArgs args)
    {
        if (sender is IConnection connection)
        {
            IsConnected = false;
            Dispatcher.DetachConnection(connection);
            StartUserDisconnectTimer();
            try
            {
                if (connection is ISocketConnection sc)
                {
                    Logger.LogTrace("Stream connection disconnected from: {endpoint}", sc.Socket.RemoteEndPoint);
                }
                else
                {
                    Logger.LogTrace("Stream connection disconnected.");
                }
            }
            catch (ObjectDisposedException)
            {
                Logger.LogTrace("Stream connection disconnected from: Unknown endpoint");
            }
        }
    }
    private void OnStreamConnectionException(object? sender, CoreLib.ExceptionEventArgs args)
    {
        Logger.LogError(args.Exception, "Stream connection error.");
    }

    private void OnConnectionException(object? sender, CoreLib.ExceptionEventArgs args)
    {
        Logger.LogError(args.Exception, "Datagram Connection error.");
    }

    /// <summary>
    /// Disposing the timer under _userDisconnectTimerLock cancels a pending countdown. When no
    /// timer exists, this does nothing.
    /// </summary>
    private void StopUserDisconnectTimer()
    {
        lock (_userDisconnectTimerLock)
        {
            _userDisconnectTimer?.Dispose();
            _userDisconnectTimer = null;
        }
    }

    /// <summary>
    /// Starts a countdown of PendingSessionTimeout seconds, but only when a user is logged in and a
    /// timeout is set. Example: a value of 300 calls OnUserDisconnectTimerCallBack after five
    /// minutes. The period is also 300 seconds, but the callback disposes the timer first.
    /// </summary>
    private void StartUserDisconnectTimer()
    {
        bool hasCurrentUser = false;
        lock (_loginOpLock)
        {
            hasCurrentUser = CurrentUser != null;
        }
        if (hasCurrentUser)
        {
            if (Settings.PendingSessionTimeout.HasValue)
            {
                // Any earlier timer is disposed first, so only one countdown runs.
                StopUserDisconnectTimer();
                var timespan = TimeSpan.FromSeconds(Settings.PendingSessionTimeout.Value);
                lock (_userDisconnectTimerLock)
                {
                    _userDisconnectTimer = new System.Threading.Timer(OnUserDisconnectTimerCallBack, null, timespan, timespan);
                }
            }
        }
    }

    /// <summary>
    /// Stops the periodic timer before calling OnUserLogout(true), so the timer does not call it a
    /// second time.
    /// </summary>
    private void OnUserDisconnectTimerCallBack(object? state)
    {
        StopUserDisconnectTimer();
        OnUserLogout(true);
    }

    /// <summary>
    /// Handles a discovery datagram. The datagram is dropped if it is a fragment, if UDP requests
    /// are ignored, if connecting is not allowed, or if the connection is already configured. It is
    /// also dropped if the buffer is empty, the payload does not deserialize, or the settings are
    /// invalid. Otherwise, when nothing is connecting, the announced settings are stored and used
    /// to connect at once, with a random delay and a registry save. Errors are logged under
    /// LogCategories.Network.
    /// </summary>
    private void OnConnectionReceived(object? sender, SentReceivedEventArgs args)
    {
        try
        {
            if (args.DataFlags == DataFlags.Fragment)
            {
                return;
            }

            if (IgnoreUdpRequests)
            {
                return;
            }

            if (!AllowConnecting)
            {
                return;
            }

            // An announcement is unauthenticated, so it may only supply a server while the client
            // has none of its own (from the registry or an earlier announcement).
            if (Settings.Connection.IsInitialized)
            {
                return;
            }

            var buffer = args.Buffer;
            if (buffer == null)
            {
                return;
            }
            // Deserializes only the payload window given by DataOffset and DataSize within the
            // buffer.
            var settings = Transformation.DeSerialize<ConnectionSettings>(buffer, args.DataOffset, args.DataSize);
            if (settings == null)
            {
                return;
            }
            if (!settings.IsValid)
            {
                return;
            }
            // TryEnter returns at once if another thread holds the lock, so a datagram that
            // arrives during a connection operation is dropped rather than queued.
            if (Monitor.TryEnter(NET_OP_LOCK))
            {
                try
                {
                    if (IsConnecting || StreamConnection.IsConnected)
                    {
                        return;
                    }

                    Settings.Connection = settings;
                    // Once marked initialized, later datagrams stop at the IsInitialized check,
                    // and the timer reconnects with these settings.
                    Settings.Connection.IsInitialized = true;

                    Connect(true, true);
                }
                catch
                {
                    throw;
                }
                finally
                {
                    Monitor.Exit(NET_OP_LOCK);
                }
            }
        }
        catch (Exception ex)
        {
            LogAddError($"Failed processing UDP message.", ex, LogCategories.Network);
        }
    }

    /// <summary>
    /// Runs on a thread-pool thread on each Elapsed event. If NET_OP_LOCK is busy, the tick is
    /// skipped. It reconnects only when the settings are initialized, nothing is connecting and the
    /// stream is down. Errors are logged.
    /// </summary>
    private void OnConnectionTimerTick(object? sender, ElapsedEventArgs e)
    {
        if (!AllowConnecting)
        {
            return;
        }
        try
        {
            if (Monitor.TryEnter(NET_OP_LOCK))
            {
                try
                {
                    if (!StreamConnection.IsConnected)
                    {
                        Logger.LogTrace($"Connection timer entered.\n{nameof(Settings.Connection.IsInitialized)}: {Settings.Connection.IsInitialized}\n{nameof(IsConnecting)}: {IsConnecting}\n{nameof(StreamConnection.IsConnected)}: {StreamConnection.IsConnected}");
                    }

                    if (!IsConnecting && Settings.Connection.IsInitialized && !StreamConnection.IsConnected)
                    {
                        Connect(false, true);
                    }
                }
                catch
                {
                    throw;
                }
                finally
                {
                    Monitor.Exit(NET_OP_LOCK);
                }
            }
        }
        catch (Exception ex)
        {
            Logger.LogError(ex, "Reconnection timer callback error.");
        }
    }

    /// <summary>
    /// Warns the user about remaining time in the ways flagged by type. None, or an uninitialized
    /// client, returns at once. Minimizing is awaited first. Sound and the alert then run together,
    /// and both are awaited before returning.
    /// </summary>
    private async Task NotifyUserTimeAsync(int minutes, TimeLeftWarningType type = TimeLeftWarningType.All)
    {
        if (type == TimeLeftWarningType.None)
        {
            return;
        }
        if (!IsInitialized)
        {
            return;
        }

        var timeValue = minutes.ToString();
        var notificationTitle = _localizationService.GetString("GIZ_TIME_NOTIFICATION_TITLE") ?? "WARNING";

        // The configured TimeNotificationMessage takes precedence. The field is overwritten on
        // each call, and the localized default is used only when the configured value is blank.
        _notificationMessage = this.GetSettingsValue<string?>(nameof(ClientSettings.TimeNotificationMessage));
        if (string.IsNullOrWhiteSpace(_notificationMessage))
        {
            _notificationMessage = _localizationService.GetString("GIZ_TIME_NOTIFICATION_MESSAGE", timeValue);
        }

        if (string.IsNullOrWhiteSpace(_notificationMessage))
        {
            return;
        }
        // Formatted only when the text contains {0}. Example: "Only {0} minutes left" with minutes
        // 5 becomes "Only 5 minutes left".
        if (_notificationMessage.IndexOf("{0}") != -1)
        {
            _notificationMessage = string.Format(_notificationMessage, timeValue);
        }

        Task? audibleTask = null;
        Task? visualTask = null;

        if (type.HasFlag(TimeLeftWarningType.Minimize))
        {
            try
            {
                // A failure to minimize is logged, and the sound and alert still follow.
                await Task.Run(OnMinimizeNonClientWindows);
            }
            catch (Exception ex)
            {
                Logger.LogError(ex, "Failed to minimize non client windows durring user time notification.");
            }
        }

        if (type.HasFlag(TimeLeftWarningType.Audible))
        {
            audibleTask = Task.Run(async () => await RunSystemWavFileAsync("*"));
        }

        if (type.HasFlag(TimeLeftWarningType.Visual))
        {
            // Awaiting ShowAlertNotification only adds the alert. WaitForResultAsync gives the
            // task that completes with the alert's result, and that task is awaited at the end.
            var result = await _serviceProvider.GetRequiredService<IClientNotificationService>().ShowAlertNotification(Gizmo.UI.AlertTypes.Warning, notificationTitle, _notificationMessage, null, Gizmo.UI.Services.NotificationAddOptions.DefaultAcknowledge);
            visualTask = result.WaitForResultAsync();
        }

        if (audibleTask != null)
        {
            await audibleTask;
        }
        if (visualTask != null)
        {
            await visualTask;
        }
    }

    /// <summary>
    /// Maps the order status to a localized title and message. Canceled shows as an error, and the
    /// others as info. A status outside the four cases shows an info alert with an empty title and
    /// message. Does nothing before the client is initialized.
    /// </summary>
    private async Task NotifyOrderStatusAsync(OrderStatus status)
    {
        if (!IsInitialized)
        {
            return;
        }

        string title = string.Empty;
        string message = string.Empty;
        Gizmo.UI.AlertTypes alertType = Gizmo.UI.AlertTypes.Info;

        switch (status)
        {
            case OrderStatus.Accepted:
                title = _localizationService.GetString("GIZ_MESSAGE_ORDER_ACCEPTED_HEADER");
                message = _localizationService.GetString("GIZ_MESSAGE_ORDER_ACCEPTED");
                break;
            case OrderStatus.Canceled:
                title = _localizationService.GetString("GIZ_MESSAGE_ORDER_CANCELED_HEADER");
                message = _localizationService.GetString("GIZ_MESSAGE_ORDER_CANCELED");
                alertType = Gizmo.UI.AlertTypes.Error;
                break;
            case OrderStatus.Pending:
                title = _localizationService.GetString("GIZ_MESSAGE_ORDER_ON_HOLD_HEADER");
                message = _localizationService.GetString("GIZ_MESSAGE_ORDER_ON_HOLD");
                break;
            case OrderStatus.Completed:
                title = _localizationService.GetString("GIZ_MESSAGE_ORDER_COMPLETED_HEADER");
                message = _localizationService.GetString("GIZ_MESSAGE_ORDER_COMPLETED");
                break;
        };

        try
        {
            var result = await _serviceProvider.GetRequiredService<IClientNotificationService>().ShowAlertNotification(alertType, title, message);
            // Waits for the alert's result only when the alert was added with code OK. Any error
            // is logged rather than thrown.
            if (result.Result == Gizmo.UI.Services.AddComponentResultCode.OK)
            {
                await result.WaitForResultAsync();
            }
        }
        catch (Exception ex)
        {
            Logger.LogError(ex, "Order status notification error.");
        }
    }


}
