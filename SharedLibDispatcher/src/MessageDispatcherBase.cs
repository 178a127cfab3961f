using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using MessagePack;
using MessagePack.Resolvers;
using NetLib;
using SharedLib.Commands;
using SharedLib.Dispatcher.Exceptions;

namespace SharedLib.Dispatcher
{
    /// <summary>
    /// Sends operations as MessagePack messages over the attached connection and completes each with the reply
    /// carrying its id; offers every other incoming message to the parsers and replies with what they give.
    /// </summary>
    public abstract class MessageDispatcherBase : IMessageDispatcher
    {
        private readonly ConcurrentDictionary<int, SyncOperation> _pending = new ConcurrentDictionary<int, SyncOperation>();
        private readonly BlockingCollection<Action> _invokeQueue = new BlockingCollection<Action>();
        private readonly object _connectionLock = new object();
        private readonly bool _parseOnInvokeQueue;
        private readonly bool _ignoreUnparsed;
        private volatile IConnection _connection;
        private int _lastOperationId;
        private Task _parsing = Task.CompletedTask;

        /// <param name="parseOnInvokeQueue">Requests reach the parsers on the thread processing the invoke
        /// queue instead of a pool thread; either way, in the order received and off the receiving thread, so
        /// that a parser may wait for a reply.</param>
        /// <param name="ignoreUnparsed">A request no parser takes gets no reply instead of a NotSupported one.</param>
        protected MessageDispatcherBase(bool parseOnInvokeQueue, bool ignoreUnparsed)
        {
            _parseOnInvokeQueue = parseOnInvokeQueue;
            _ignoreUnparsed = ignoreUnparsed;
        }

        public event EventHandler<DispatcherExceptionEventArgs> DispatcherException;

        /// <summary>
        /// MessagePack options of the messages: members of any type go by their runtime type, and a received
        /// LZ4-compressed message is decompressed.
        /// </summary>
        public static MessagePackSerializerOptions SerializerOptions { get; } =
            ContractlessStandardResolver.Options.WithCompression(MessagePackCompression.Lz4BlockArray);

        public List<IMessageParser> Parsers { get; } = new List<IMessageParser>();

        public int ProtocolVersion { get; set; }

        /// <summary>
        /// Above zero, sent messages are LZ4-compressed.
        /// </summary>
        public int CompressionLevel { get; set; }

        public bool IsValid => _connection?.IsConnected == true;

        public ISyncOperation CreateSyncOperation(CommandType type, params object[] parameters)
        {
            var request = new DispatcherMessage
            {
                Id = Interlocked.Increment(ref _lastOperationId),
                Type = type,
                Data = parameters,
            };
            return new SyncOperation(this, request);
        }

        /// <summary>
        /// Attaches a connection, detaching the current one; messages it receives are dispatched from now on.
        /// </summary>
        public void AttachConnection(IConnection connection)
        {
            lock (_connectionLock)
            {
                DetachCurrent();
                connection.Received += OnConnectionReceived;
                _connection = connection;
            }
        }

        /// <summary>
        /// Detaches the connection if it is the attached one, and resets: pending operations end as lost.
        /// </summary>
        public void DetachConnection(IConnection connection)
        {
            lock (_connectionLock)
            {
                if (connection == null || connection != _connection)
                    return;

                connection.Received -= OnConnectionReceived;
                _connection = null;
                OnReset(OperationState.ConnectionLost);
            }
        }

        public void DetachCurrent()
        {
            lock (_connectionLock)
            {
                DetachConnection(_connection);
            }
        }

        public void QueueInvoke(Action action) => _invokeQueue.Add(action);

        /// <summary>
        /// Waits up to <paramref name="timeout"/> for a queued action, then runs it and every other one queued,
        /// on the calling thread.
        /// </summary>
        public void ProcessInvokeQueue(TimeSpan timeout)
        {
            if (!_invokeQueue.TryTake(out var action, timeout))
                return;

            do
            {
                try
                {
                    action();
                }
                catch (Exception ex)
                {
                    RaiseDispatcherException(ex);
                }
            }
            while (_invokeQueue.TryTake(out action));
        }

        /// <summary>
        /// Ends every pending operation with <paramref name="state"/>.
        /// </summary>
        protected virtual void OnReset(OperationState state)
        {
            foreach (var id in _pending.Keys)
            {
                if (_pending.TryRemove(id, out var operation))
                    operation.Complete(new DispatcherMessage { Id = id, IsReply = true, State = state });
            }
        }

        private async Task SendAsync(SyncOperation operation, CancellationToken cancellationToken)
        {
            var connection = _connection ?? throw new ConnectionLostException();
            _pending[operation.Request.Id] = operation;
            try
            {
                await connection.SendAsync(Serialize(operation.Request), cancellationToken);
            }
            catch
            {
                _pending.TryRemove(operation.Request.Id, out _);
                throw;
            }
        }

        private byte[] Serialize(DispatcherMessage message) =>
            MessagePackSerializer.Serialize(message, CompressionLevel > 0 ? SerializerOptions : SerializerOptions.WithCompression(MessagePackCompression.None));

        private void OnConnectionReceived(object sender, SentReceivedEventArgs args)
        {
            try
            {
                if (args.DataFlags == DataFlags.Fragment)
                    return;

                var message = MessagePackSerializer.Deserialize<DispatcherMessage>(new ReadOnlyMemory<byte>(args.Buffer, args.DataOffset, args.DataSize), SerializerOptions);
                if (message.IsReply)
                {
                    if (_pending.TryRemove(message.Id, out var operation))
                        operation.Complete(message);
                }
                else if (_parseOnInvokeQueue)
                {
                    QueueInvoke(() => Parse((IConnection)sender, message));
                }
                else
                {
                    var connection = (IConnection)sender;
                    _parsing = _parsing.ContinueWith(_ => Parse(connection, message), TaskScheduler.Default);
                }
            }
            catch (Exception ex)
            {
                RaiseDispatcherException(ex);
            }
        }

        private void Parse(IConnection connection, DispatcherMessage message)
        {
            var reply = new DispatcherMessage { Id = message.Id, IsReply = true, Type = message.Type, State = OperationState.NotSupported };
            try
            {
                foreach (var parser in Parsers)
                {
                    if (parser.TryParse(this, message, out var result))
                    {
                        reply.State = OperationState.Completed;
                        reply.Data = result;
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                reply.State = OperationState.Failed;
                RaiseDispatcherException(ex);
            }

            if (reply.State == OperationState.NotSupported && _ignoreUnparsed)
                return;

            try
            {
                connection.SendAsync(Serialize(reply)).GetAwaiter().GetResult();
            }
            catch (Exception ex)
            {
                RaiseDispatcherException(ex);
            }
        }

        private void RaiseDispatcherException(Exception exception) =>
            DispatcherException?.Invoke(this, new DispatcherExceptionEventArgs(exception));

        private sealed class SyncOperation : ISyncOperation
        {
            private readonly MessageDispatcherBase _dispatcher;
            private readonly TaskCompletionSource<DispatcherMessage> _reply =
                new TaskCompletionSource<DispatcherMessage>(TaskCreationOptions.RunContinuationsAsynchronously);

            public SyncOperation(MessageDispatcherBase dispatcher, DispatcherMessage request)
            {
                _dispatcher = dispatcher;
                Request = request;
            }

            public DispatcherMessage Request { get; }

            public object DataObject => _reply.Task.IsCompletedSuccessfully && _reply.Task.Result.Data?.Length > 0 ? _reply.Task.Result.Data[0] : null;

            public Task StartAsync(CancellationToken cancellationToken = default) => _dispatcher.SendAsync(this, cancellationToken);

            public async Task WaitCompleteAsync(CancellationToken cancellationToken = default)
            {
                DispatcherMessage reply;
                try
                {
                    reply = await _reply.Task.WaitAsync(cancellationToken).ConfigureAwait(false);
                }
                catch (OperationCanceledException)
                {
                    _dispatcher._pending.TryRemove(Request.Id, out _);
                    throw;
                }
                switch (reply.State)
                {
                    case OperationState.NotSupported:
                        throw new OperationNotSupportedException($"Operation {Request.Type} is not supported by the other side.");
                    case OperationState.Failed:
                        throw new InvalidOperationException($"Operation {Request.Type} failed on the other side.");
                    case OperationState.ConnectionLost:
                        throw new ConnectionLostException();
                }
            }

            public void StartEx() => StartAsync().GetAwaiter().GetResult();

            public void WaitCompleteEx() => WaitCompleteAsync().GetAwaiter().GetResult();

            public T GetMessagePackResult<T>(int index = 0, bool throwIfNull = true)
            {
                var data = _reply.Task.Result.Data;
                if (data != null && index < data.Length && data[index] is byte[] payload)
                    return MessagePackSerializer.Deserialize<T>(payload, SerializerOptions);
                if (throwIfNull)
                    throw new InvalidOperationException($"Operation {Request.Type} has no result in slot {index}.");
                return default;
            }

            public void Complete(DispatcherMessage reply) => _reply.TrySetResult(reply);
        }
    }
}
