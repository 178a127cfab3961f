// Stand-in for NetLib's SocketConnection (outside library, not available): a connection over a
// System.Net.Sockets socket. A stream socket with chunking sends and receives whole messages, each framed by
// a 4-byte little-endian length; a datagram socket reports each datagram it receives.
using System.Buffers.Binary;
using System.Net;
using System.Net.Sockets;

namespace NetLib;

public class SocketConnection : ISocketConnection
{
    private readonly SemaphoreSlim _sendLock = new(1, 1);
    private volatile bool _isConnected;
    private volatile bool _isClosed;

    public SocketConnection() => Socket = new Socket(SocketType.Stream, ProtocolType.Tcp);

    public SocketConnection(AddressFamily addressFamily, SocketType socketType, ProtocolType protocolType) =>
        Socket = new Socket(addressFamily, socketType, protocolType);

    public event EventHandler<SentReceivedEventArgs> Received;

    public event EventHandler<ConnectDisconnectEventArgs> EndpointDisconnected;

    public event EventHandler<CoreLib.ExceptionEventArgs> Exception;

    public Socket Socket { get; }

    public bool IsConnected => _isConnected;

    public bool NoDelay { get; set; }

    public bool IsChunkingEnabled { get; set; }

    public bool KeepAlive { get; set; }

    /// <summary>Milliseconds between keep-alive probes.</summary>
    public int KeepAliveInterval { get; set; }

    /// <summary>Milliseconds of silence before the first keep-alive probe.</summary>
    public int KeepAliveTimeOut { get; set; }

    public void Bind(IPAddress address, int port) => Socket.Bind(new IPEndPoint(address, port));

    public void Connect(Uri uri)
    {
        if (NoDelay)
            Socket.NoDelay = true;
        if (KeepAlive)
        {
            Socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.KeepAlive, true);
            Socket.SetSocketOption(SocketOptionLevel.Tcp, SocketOptionName.TcpKeepAliveTime, Math.Max(1, KeepAliveTimeOut / 1000));
            Socket.SetSocketOption(SocketOptionLevel.Tcp, SocketOptionName.TcpKeepAliveInterval, Math.Max(1, KeepAliveInterval / 1000));
        }
        Socket.Connect(uri.Host, uri.Port);
        _isConnected = true;
    }

    public async Task SendAsync(byte[] data, CancellationToken cancellationToken = default)
    {
        var frame = data;
        if (IsChunkingEnabled)
        {
            frame = new byte[4 + data.Length];
            BinaryPrimitives.WriteInt32LittleEndian(frame, data.Length);
            data.CopyTo(frame, 4);
        }
        await _sendLock.WaitAsync(cancellationToken);
        try
        {
            for (int sent = 0; sent < frame.Length;)
                sent += await Socket.SendAsync(frame.AsMemory(sent), SocketFlags.None, cancellationToken);
        }
        finally
        {
            _sendLock.Release();
        }
    }

    public void Receive() => _ = Task.Run(ReceiveLoopAsync);

    public void ShutDown()
    {
        if (_isConnected)
            Socket.Shutdown(SocketShutdown.Both);
    }

    public void Close()
    {
        _isClosed = true;
        _isConnected = false;
        Socket.Close();
    }

    private async Task ReceiveLoopAsync()
    {
        var buffer = new byte[ushort.MaxValue];
        try
        {
            if (Socket.SocketType != SocketType.Stream)
            {
                EndPoint any = new IPEndPoint(Socket.AddressFamily == AddressFamily.InterNetworkV6 ? IPAddress.IPv6Any : IPAddress.Any, 0);
                while (true)
                {
                    var result = await Socket.ReceiveFromAsync(buffer, SocketFlags.None, any);
                    Received?.Invoke(this, new SentReceivedEventArgs(buffer, 0, result.ReceivedBytes, DataFlags.None));
                }
            }

            if (IsChunkingEnabled)
            {
                while (await ReceiveExactlyAsync(buffer.AsMemory(0, 4)))
                {
                    var message = new byte[BinaryPrimitives.ReadInt32LittleEndian(buffer)];
                    if (!await ReceiveExactlyAsync(message))
                        break;
                    Received?.Invoke(this, new SentReceivedEventArgs(message, 0, message.Length, DataFlags.None));
                }
            }
            else
            {
                for (int read; (read = await Socket.ReceiveAsync(buffer, SocketFlags.None)) > 0;)
                    Received?.Invoke(this, new SentReceivedEventArgs(buffer, 0, read, DataFlags.Fragment));
            }
        }
        catch (System.Exception ex) when (!_isClosed)
        {
            Exception?.Invoke(this, new CoreLib.ExceptionEventArgs(ex));
        }
        catch
        {
            // Closed here: the receive ends without reporting anything.
            return;
        }

        if (_isConnected && !_isClosed)
        {
            _isConnected = false;
            EndpointDisconnected?.Invoke(this, new ConnectDisconnectEventArgs());
        }
    }

    private async Task<bool> ReceiveExactlyAsync(Memory<byte> buffer)
    {
        for (int read = 0, count; read < buffer.Length; read += count)
        {
            if ((count = await Socket.ReceiveAsync(buffer[read..], SocketFlags.None)) == 0)
                return false;
        }
        return true;
    }
}
