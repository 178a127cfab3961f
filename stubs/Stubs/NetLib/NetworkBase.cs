// Stand-in for NetLib's NetworkBase (outside library, not available): the base of a networked program. It
// holds the stream and datagram connections (reporting each change), a connection timer, the lock for
// network operations, network availability from System.Net.NetworkInformation, and the connect outcome
// events, property change notification; Initialize and Deinitialize run the derived class's OnInitialize and OnDeinitialize.
using System.Net.NetworkInformation;
using System.Net.Sockets;
using CoreLib.Net;

namespace NetLib;

public abstract class NetworkBase : SharedLib.PropertyChangedBase
{
    protected readonly object NET_OP_LOCK = new();
    private IConnection _streamConnection = new SocketConnection();
    private IConnection _dataGramConnection = new SocketConnection(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);

    protected NetworkBase()
    {
        NetworkChange.NetworkAvailabilityChanged += (sender, e) => OnNetworkAvailabilityChanged(sender, e);
    }

    public event Func<object, ConnectEventArgs, Task> ConnectSuccessful;

    public event Func<object, ConnectEventArgs, Task> ConnectFailed;

    public bool IsNetworkInitialized { get; private set; }

    public bool IsAvailable => NetworkInterface.GetIsNetworkAvailable();

    public IConnection StreamConnection
    {
        get => _streamConnection;
        protected set => ChangeConnection(ref _streamConnection, value);
    }

    public IConnection DataGramConnection
    {
        get => _dataGramConnection;
        protected set => ChangeConnection(ref _dataGramConnection, value);
    }

    protected System.Timers.Timer ConnectionTimer { get; } = new();

    public bool Initialize()
    {
        lock (NET_OP_LOCK)
        {
            if (!IsNetworkInitialized)
                IsNetworkInitialized = OnInitialize();
            return IsNetworkInitialized;
        }
    }

    public bool Deinitialize()
    {
        lock (NET_OP_LOCK)
        {
            if (IsNetworkInitialized)
                IsNetworkInitialized = !OnDeinitialize();
            return !IsNetworkInitialized;
        }
    }

    protected abstract bool OnInitialize();

    protected abstract bool OnDeinitialize();

    protected virtual void OnNetworkConnectionChanged(IConnection oldConnection, IConnection newConnection)
    {
    }

    protected virtual void OnNetworkAvailabilityChanged(object sender, NetworkAvailabilityEventArgs e)
    {
    }

    /// <summary>Runs every ConnectSuccessful handler and completes when they all have.</summary>
    protected Task RaiseConnectSuccessful(ConnectEventArgs args) => RaiseAsync(ConnectSuccessful, args);

    /// <summary>Runs every ConnectFailed handler and completes when they all have.</summary>
    protected Task RaiseConnectFailed(ConnectEventArgs args) => RaiseAsync(ConnectFailed, args);

    private Task RaiseAsync(Func<object, ConnectEventArgs, Task> handlers, ConnectEventArgs args) =>
        handlers == null
            ? Task.CompletedTask
            : Task.WhenAll(handlers.GetInvocationList().Cast<Func<object, ConnectEventArgs, Task>>().Select(handler => handler(this, args)));

    private void ChangeConnection(ref IConnection field, IConnection value)
    {
        var oldConnection = field;
        if (oldConnection == value)
            return;
        field = value;
        OnNetworkConnectionChanged(oldConnection, value);
    }
}
