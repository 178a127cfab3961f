// Stand-in for NetLib's connection contracts and their event args (outside library, not available): a
// connection that connects, sends, receives in the background and reports what it received, a lost endpoint
// and its errors through events.
using System.Net.Sockets;

namespace NetLib;

public interface IConnection
{
    bool IsConnected { get; }

    void Connect(Uri uri);

    /// <summary>Starts receiving in the background; each message received raises <see cref="Received"/>.</summary>
    void Receive();

    Task SendAsync(byte[] data, CancellationToken cancellationToken = default);

    void ShutDown();

    void Close();

    event EventHandler<SentReceivedEventArgs> Received;

    event EventHandler<ConnectDisconnectEventArgs> EndpointDisconnected;

    event EventHandler<CoreLib.ExceptionEventArgs> Exception;
}

public interface ISocketConnection : IConnection
{
    Socket Socket { get; }
}

/// <summary>None: the data is a whole message (a chunk or a datagram); Fragment: a piece of a stream.</summary>
public enum DataFlags
{
    None,
    Fragment,
}

public class ConnectDisconnectEventArgs : EventArgs
{
}

public class SentReceivedEventArgs(byte[] buffer, int dataOffset, int dataSize, DataFlags dataFlags) : EventArgs
{
    public byte[] Buffer { get; } = buffer;

    public int DataOffset { get; } = dataOffset;

    public int DataSize { get; } = dataSize;

    public DataFlags DataFlags { get; } = dataFlags;
}
