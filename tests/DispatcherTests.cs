/*
 * Runs a message dispatcher over a real loopback TCP connection and checks what it sends, receives
 * and reports from the other end of that connection. ConnectAsync builds each pair: a dispatcher
 * attached to a SocketConnection, and the accepted raw socket that plays the other side. SendAsync
 * and ReceiveAsync write and read frames on that socket by hand. Each frame is a four-byte
 * little-endian length followed by a MessagePack-serialized DispatcherMessage, using the
 * dispatcher's own SerializerOptions. Each connected test closes the connection, the accepted
 * socket and the listener in a finally block, so a failed assertion does not leave the port open.
 */
using System;
using System.Buffers.Binary;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using MessagePack;
using NetLib;
using SharedLib.Commands;
using SharedLib.Dispatcher;
using SharedLib.Dispatcher.Exceptions;
using Xunit;

namespace Tests
{
    public class DispatcherTests
    {
        /// <summary>
        /// Bare subclass so the base dispatcher can be built; the two false flags are passed
        /// through as they stand.
        /// </summary>
        private class TestDispatcher : MessageDispatcherBase
        {
            public TestDispatcher() : base(false, false)
            {
            }
        }

        /// <summary>
        /// Accepts every message it is given and answers with a serialized "handled".
        /// </summary>
        private class TestParser : IMessageParser
        {
            /// <summary>
            /// TrySetResult keeps only the first message seen, so later parses do not throw on an
            /// already completed source.
            /// </summary>
            public TaskCompletionSource<DispatcherMessage> Parsed { get; } = new TaskCompletionSource<DispatcherMessage>();

            public bool TryParse(IMessageDispatcher dispatcher, DispatcherMessage message, out object[] result)
            {
                // Reply data items are MessagePack byte arrays, which is why the test deserializes
                // reply.Data[0] as a string.
                result = new object[] { MessagePackSerializer.Serialize("handled") };
                Parsed.TrySetResult(message);
                return true;
            }
        }

        // Asks the other side back from within its parse, as the client's group configuration reset does.
        private class AskingParser : IMessageParser
        {
            public bool TryParse(IMessageDispatcher dispatcher, DispatcherMessage message, out object[] result)
            {
                // The parse blocks here until the other side answers. The test receives its final
                // reply only after answering this nested request, so the dispatcher has to keep
                // handling replies while a parse waits.
                var op = dispatcher.CreateSyncOperation(CommandType.ClientSettingsManagement);
                op.StartEx();
                op.WaitCompleteEx();
                result = new object[] { MessagePackSerializer.Serialize(op.GetMessagePackResult<string>()) };
                return true;
            }
        }

        /// <summary>
        /// Fails every parse; the test expects the dispatcher to answer the request with a Failed
        /// state rather than drop it.
        /// </summary>
        private class ThrowingParser : IMessageParser
        {
            public bool TryParse(IMessageDispatcher dispatcher, DispatcherMessage message, out object[] result) =>
                throw new InvalidOperationException("parser failed");
        }

        // A loopback listener stands for the other side; the dispatcher's connection is a SocketConnection, as
        // the client sets it up.
        private static async Task<(TestDispatcher, SocketConnection, Socket)> ConnectAsync(TcpListener listener)
        {
            var dispatcher = new TestDispatcher();
            var connection = new SocketConnection { NoDelay = true, IsChunkingEnabled = true };
            // Connect runs before AcceptSocketAsync; the started listener holds the pending
            // connection, so the accept then completes with it.
            connection.Connect(new Uri($"tcp://{listener.LocalEndpoint}"));
            var other = await listener.AcceptSocketAsync();
            // Attaching before Receive means the dispatcher is in place when the first frame is
            // read.
            dispatcher.AttachConnection(connection);
            connection.Receive();
            return (dispatcher, connection, other);
        }

        private static async Task SendAsync(Socket socket, DispatcherMessage message)
        {
            var payload = MessagePackSerializer.Serialize(message, MessageDispatcherBase.SerializerOptions);
            var frame = new byte[4 + payload.Length];
            // Example: a 30-byte payload gives a 34-byte frame whose first four bytes are 1E 00 00
            // 00.
            BinaryPrimitives.WriteInt32LittleEndian(frame, payload.Length);
            payload.CopyTo(frame, 4);
            await socket.SendAsync(frame, SocketFlags.None);
        }

        private static async Task<DispatcherMessage> ReceiveAsync(Socket socket)
        {
            var header = new byte[4];
            await ReceiveExactlyAsync(socket, header);
            // The header value sizes the payload buffer exactly, so the next read takes one
            // message and nothing of the following frame.
            var payload = new byte[BinaryPrimitives.ReadInt32LittleEndian(header)];
            await ReceiveExactlyAsync(socket, payload);
            return MessagePackSerializer.Deserialize<DispatcherMessage>(payload, MessageDispatcherBase.SerializerOptions);
        }

        private static async Task ReceiveExactlyAsync(Socket socket, byte[] buffer)
        {
            // ReceiveAsync may return fewer bytes than asked, so the loop resumes at the offset
            // already filled until the buffer is full.
            for (int read = 0; read < buffer.Length;)
                read += await socket.ReceiveAsync(buffer.AsMemory(read), SocketFlags.None);
        }

        [Fact]
        public async Task Operation_CompletesWithTheReplyOverTheConnection()
        {
            // Port 0 lets the OS choose a free port, which ConnectAsync reads back through
            // LocalEndpoint.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var (dispatcher, connection, other) = await ConnectAsync(listener);
            // One ten-second token bounds every wait in this test, so a lost message fails it
            // instead of hanging.
            using var timeout = new CancellationTokenSource(TimeSpan.FromSeconds(10));
            try
            {
                Assert.True(dispatcher.IsValid);
                // The extra arguments travel in the request's Data; the test finds the serialized
                // 42 at index 1.
                var op = dispatcher.CreateSyncOperation(CommandType.UserDataOperation, UserOperations.UserCreditLimitGet, MessagePackSerializer.Serialize(42));
                // StartAsync only sends, and the result is awaited separately, which lets the test
                // read the request and answer it in between.
                await op.StartAsync(timeout.Token);

                var request = await ReceiveAsync(other);
                Assert.False(request.IsReply);
                Assert.Equal(CommandType.UserDataOperation, request.Type);
                Assert.Equal(42, MessagePackSerializer.Deserialize<int>((byte[])request.Data[1]));
                // The reply is matched to the operation by reusing the request's Id with IsReply
                // set; the Completed state is what lets the wait end with a result.
                await SendAsync(other, new DispatcherMessage { Id = request.Id, IsReply = true, State = OperationState.Completed, Data = new object[] { MessagePackSerializer.Serialize("credit") } });

                await op.WaitCompleteAsync(timeout.Token);
                Assert.Equal("credit", op.GetMessagePackResult<string>());
            }
            finally
            {
                connection.Close();
                other.Close();
                listener.Stop();
            }
        }

        [Fact]
        public async Task Request_FromTheOtherSide_ReachesARegisteredParser()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var (dispatcher, connection, other) = await ConnectAsync(listener);
            var parser = new TestParser();
            dispatcher.Parsers.Add(parser);
            try
            {
                // IsReply is left false, so this arrives as a request; its answer must carry Id 7
                // back.
                await SendAsync(other, new DispatcherMessage { Id = 7, Type = CommandType.EventNotify, Data = new object[] { "event" } });

                // WaitAsync caps the wait at ten seconds, so a request that never reaches the
                // parser fails the test.
                var parsed = await parser.Parsed.Task.WaitAsync(TimeSpan.FromSeconds(10));
                Assert.Equal(CommandType.EventNotify, parsed.Type);
                Assert.Equal("event", parsed.Data[0]);
                var reply = await ReceiveAsync(other).WaitAsync(TimeSpan.FromSeconds(10));
                Assert.True(reply.IsReply);
                Assert.Equal(7, reply.Id);
                Assert.Equal(OperationState.Completed, reply.State);
                Assert.Equal("handled", MessagePackSerializer.Deserialize<string>((byte[])reply.Data[0]));
            }
            finally
            {
                connection.Close();
                other.Close();
                listener.Stop();
            }
        }

        [Fact]
        public async Task Parser_ThatAsksTheOtherSideBack_GetsItsReplyAndAnswers()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var (dispatcher, connection, other) = await ConnectAsync(listener);
            dispatcher.Parsers.Add(new AskingParser());
            try
            {
                // The first frame the socket gets back is the parser's nested request, not yet the
                // answer to Id 7.
                await SendAsync(other, new DispatcherMessage { Id = 7, Type = CommandType.EventNotify });

                var asked = await ReceiveAsync(other).WaitAsync(TimeSpan.FromSeconds(10));
                Assert.False(asked.IsReply);
                Assert.Equal(CommandType.ClientSettingsManagement, asked.Type);
                // Answering the nested request unblocks the parser, which then puts the received
                // string into its own reply to Id 7.
                await SendAsync(other, new DispatcherMessage { Id = asked.Id, IsReply = true, State = OperationState.Completed, Data = new object[] { MessagePackSerializer.Serialize("configuration") } });

                var reply = await ReceiveAsync(other).WaitAsync(TimeSpan.FromSeconds(10));
                Assert.True(reply.IsReply);
                Assert.Equal(7, reply.Id);
                Assert.Equal(OperationState.Completed, reply.State);
                Assert.Equal("configuration", MessagePackSerializer.Deserialize<string>((byte[])reply.Data[0]));
            }
            finally
            {
                connection.Close();
                other.Close();
                listener.Stop();
            }
        }

        [Fact]
        public async Task ErrorReplies_UnparsedFailedAndLost()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var (dispatcher, connection, other) = await ConnectAsync(listener);
            using var timeout = new CancellationTokenSource(TimeSpan.FromSeconds(10));
            try
            {
                // A request no parser takes is answered NotSupported; one whose parser throws, Failed.
                await SendAsync(other, new DispatcherMessage { Id = 1, Type = CommandType.EventNotify });
                Assert.Equal(OperationState.NotSupported, (await ReceiveAsync(other).WaitAsync(timeout.Token)).State);
                // The parser is added only after the first request, so that request had none to
                // take it.
                dispatcher.Parsers.Add(new ThrowingParser());
                await SendAsync(other, new DispatcherMessage { Id = 2, Type = CommandType.EventNotify });
                Assert.Equal(OperationState.Failed, (await ReceiveAsync(other).WaitAsync(timeout.Token)).State);

                // The same replies to the dispatcher's own operations end its wait with an exception.
                var unsupported = dispatcher.CreateSyncOperation(CommandType.LogManagement, LogManagement.Add, "message");
                await unsupported.StartAsync(timeout.Token);
                var request = await ReceiveAsync(other).WaitAsync(timeout.Token);
                await SendAsync(other, new DispatcherMessage { Id = request.Id, IsReply = true, State = OperationState.NotSupported });
                // NotSupported surfaces as OperationNotSupportedException, while Failed below
                // surfaces as InvalidOperationException.
                await Assert.ThrowsAsync<OperationNotSupportedException>(() => unsupported.WaitCompleteAsync(timeout.Token));

                var failed = dispatcher.CreateSyncOperation(CommandType.LogManagement, LogManagement.Add, "message");
                await failed.StartAsync(timeout.Token);
                request = await ReceiveAsync(other).WaitAsync(timeout.Token);
                await SendAsync(other, new DispatcherMessage { Id = request.Id, IsReply = true, State = OperationState.Failed });
                await Assert.ThrowsAsync<InvalidOperationException>(() => failed.WaitCompleteAsync(timeout.Token));

                // Detaching the connection ends a pending operation as lost.
                var pending = dispatcher.CreateSyncOperation(CommandType.LogManagement, LogManagement.Add, "message");
                await pending.StartAsync(timeout.Token);
                // No reply is sent for this operation, so its wait can end only through the
                // detach.
                dispatcher.DetachCurrent();
                await Assert.ThrowsAsync<ConnectionLostException>(() => pending.WaitCompleteAsync(timeout.Token));
            }
            finally
            {
                connection.Close();
                other.Close();
                listener.Stop();
            }
        }

        [Fact]
        public async Task WithoutConnection_DispatcherIsNotValid()
        {
            var dispatcher = new TestDispatcher();

            Assert.False(dispatcher.IsValid);
            // Without an attached connection, both the explicit check and starting an operation
            // fail with ConnectionLostException.
            Assert.Throws<ConnectionLostException>(() => dispatcher.ThrowIfInvalidDispatcher());
            var op = dispatcher.CreateSyncOperation(CommandType.LogManagement, LogManagement.Add, "message");
            await Assert.ThrowsAsync<ConnectionLostException>(() => op.StartAsync());
        }

        [Fact]
        public void InvokeQueue_RunsQueuedActionsOnTheProcessingThread()
        {
            var dispatcher = new TestDispatcher();
            int ranOn = 0;
            // The action is queued from a second thread that is joined first, so the queue already
            // holds it when processing starts.
            var queued = new Thread(() => dispatcher.QueueInvoke(() => ranOn = Environment.CurrentManagedThreadId));
            queued.Start();
            queued.Join();

            // The queued action must run on the calling thread, so ranOn has to equal this test
            // thread's id.
            dispatcher.ProcessInvokeQueue(TimeSpan.FromSeconds(5));

            Assert.Equal(Environment.CurrentManagedThreadId, ranOn);
        }
    }
}
