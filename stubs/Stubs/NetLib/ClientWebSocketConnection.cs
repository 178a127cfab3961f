// Stand-in for NetLib's ClientWebSocketConnection (outside library, not available): a connection over
// System.Net.WebSockets.ClientWebSocket; each binary message sent or received is one message.
using System.Net.WebSockets;

namespace NetLib;

public class ClientWebSocketConnection : IConnection
{
    private readonly ClientWebSocket _webSocket = new();
    private readonly SemaphoreSlim _sendLock = new(1, 1);
    private volatile bool _isClosed;

    public event EventHandler<SentReceivedEventArgs> Received;

    public event EventHandler<ConnectDisconnectEventArgs> EndpointDisconnected;

    public event EventHandler<CoreLib.ExceptionEventArgs> Exception;

    public bool IsConnected => !_isClosed && _webSocket.State == WebSocketState.Open;

    public void SetRequestHeader(string headerName, string headerValue) => _webSocket.Options.SetRequestHeader(headerName, headerValue);

    public void Connect(Uri uri) => _webSocket.ConnectAsync(uri, CancellationToken.None).GetAwaiter().GetResult();

    public async Task SendAsync(byte[] data, CancellationToken cancellationToken = default)
    {
        await _sendLock.WaitAsync(cancellationToken);
        try
        {
            await _webSocket.SendAsync(data, WebSocketMessageType.Binary, true, cancellationToken);
        }
        finally
        {
            _sendLock.Release();
        }
    }

    public void Receive() => _ = Task.Run(ReceiveLoopAsync);

    public void ShutDown()
    {
        if (IsConnected)
            _webSocket.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, null, CancellationToken.None).GetAwaiter().GetResult();
    }

    public void Close()
    {
        _isClosed = true;
        _webSocket.Abort();
        _webSocket.Dispose();
    }

    private async Task ReceiveLoopAsync()
    {
        var buffer = new byte[ushort.MaxValue];
        using var message = new MemoryStream();
        try
        {
            while (true)
            {
                var result = await _webSocket.ReceiveAsync(buffer, CancellationToken.None);
                if (result.MessageType == WebSocketMessageType.Close)
                {
                    await _webSocket.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, null, CancellationToken.None);
                    break;
                }
                message.Write(buffer, 0, result.Count);
                if (!result.EndOfMessage)
                    continue;
                Received?.Invoke(this, new SentReceivedEventArgs(message.ToArray(), 0, (int)message.Length, DataFlags.None));
                message.SetLength(0);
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

        if (!_isClosed)
            EndpointDisconnected?.Invoke(this, new ConnectDisconnectEventArgs());
    }
}
