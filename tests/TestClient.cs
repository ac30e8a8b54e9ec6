/*
 * Gives tests a raw loopback client of a ServerEngine, and a GateServer that reaches an engine
 * through the test's own listener. TestClient makes a socket pair through a temporary listener,
 * hands the server end to the engine, and reads the client end on a background thread. Each framed
 * message read there goes into a blocking queue, from which Receive, Reply and IsClosed take.
 * GateServer runs an accept loop that hands every socket to an engine initialized with the chosen
 * contract format, and logs on real client connections to it.
 */
using System;
using System.Collections.Concurrent;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Basic.Controllers;
using ESFramework.Server;
using ESPlus.Application.Basic;
using MessageHeaders;
using Net.Connections;
using Protocol;

namespace Tests
{
    /// <summary>
    /// A raw client of a server engine behind the licence gate: the test accepts a loopback socket
    /// and hands it to the engine, then sends and reads framed messages on the other end.
    /// </summary>
    internal sealed class TestClient : IDisposable
    {
        /// <summary>
        /// Default destination for messages that name no user, used for requests that the server
        /// itself handles.
        /// </summary>
        public static readonly string ServerID = TextCodec.DecodeBase64Unicode("XwAwAA==");
        public static readonly StreamContractFormatter Formatter = new StreamContractFormatter();
        public static readonly BasicMessageTypeRoom Types = new BasicMessageTypeRoom();

        private readonly TcpClient client = new TcpClient();
        private readonly HeaderedConnection connection;
        /// <summary>
        /// Filled by the receive thread. CompleteAdding is called when that thread's read loop
        /// returns, which marks the connection as ended.
        /// </summary>
        private readonly BlockingCollection<Message> received = new BlockingCollection<Message>();

        public TestClient(ServerEngine engine, string userID)
        {
            this.UserID = userID;
            // The listener exists only to pair this client with one accepted socket and is stopped
            // straight away. The engine sees the client's local endpoint as the remote address,
            // which is why Address uses LocalEndPoint.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            this.client.Connect((IPEndPoint)listener.LocalEndpoint);
            Socket accepted = listener.AcceptSocket();
            listener.Stop();
            // The true argument makes the stream own the accepted socket, so the engine's side of
            // the connection closes that socket.
            engine.OnConnectionAccepted(new NetworkStream(accepted, true), accepted.RemoteEndPoint);

            this.connection = new HeaderedConnection(this.client.GetStream(), this.Address, MessageHeader.HeaderSize, (c, m) => this.received.Add(m));
            // Once ReceiveMessages returns, CompleteAdding makes later TryTake calls return at
            // once with nothing when the queue is empty, rather than wait out their timeout.
            Thread thread = new Thread(() => { this.connection.ReceiveMessages(this.connection.HeaderBuffer); this.received.CompleteAdding(); });
            thread.IsBackground = true;
            thread.Start();
        }

        public string UserID { get; private set; }

        public IPEndPoint Address
        {
            get { return (IPEndPoint)this.client.Client.LocalEndPoint; }
        }

        public void Send(Message message)
        {
            this.connection.Send(message.ToStream());
        }

        public void Send<T>(int messageType, T body, string destUserID = null) where T : class
        {
            // A null destination sends the message to ServerID.
            this.Send(Formatter.Serialize(this.UserID, messageType, body, destUserID ?? ServerID));
        }

        /// <summary>
        /// The next message, or null when none comes within the wait or the connection is closed.
        /// </summary>
        public Message Receive(int waitMs = 5000)
        {
            Message message;
            // On timeout, or when adding is complete and the queue is empty, TryTake fails and
            // message is left null.
            this.received.TryTake(out message, waitMs);
            return message;
        }

        public TResponse Reply<TResponse>() where TResponse : class, new()
        {
            return Formatter.DeserializeBody<TResponse>(this.Receive());
        }

        public LogonResult Logon(string password = "pw", string authorizedUser = null)
        {
            this.Send(Types.Logon, new ReqLogonContract(password, this.UserID, authorizedUser ?? ClientContext.Instance.AuthorizedUserType));
            return this.Reply<ResLogonContract>().LogonResult;
        }

        public bool IsClosed()
        {
            // Waits up to three seconds. If a message arrives it is consumed and discarded, and
            // the result is false. The result is true only when no message came and the receive
            // loop has ended.
            return this.Receive(3000) == null && this.received.IsAddingCompleted;
        }

        public void Dispose()
        {
            this.client.Close();
        }
    }
}

namespace Tests
{
    /// <summary>
    /// A server engine behind the licence gate, reached on a loopback port: the test's own listener
    /// hands each accepted socket to the engine.
    /// </summary>
    internal sealed class GateServer : IDisposable
    {
        private readonly TcpListener listener = new TcpListener(IPAddress.Loopback, 0);

        /// <summary>
        /// The engine is given port 0 but gets sockets from this listener. UDP is started on the
        /// listener's port number, so TCP and UDP share one port.
        /// </summary>
        public GateServer(Serialization.Bodies.ContractFormatKind contractFormat = Serialization.Bodies.ContractFormatKind.Stream)
        {
            this.Engine = new ServerEngine(0, contractFormat);
            this.Engine.Initialize();
            this.listener.Start();
            this.Engine.StartUdp(this.Port);
            Thread thread = new Thread(() =>
            {
                try
                {
                    // Runs until Dispose stops the listener, which makes the blocked AcceptSocket
                    // throw SocketException and ends the loop.
                    while (true)
                    {
                        Socket accepted = this.listener.AcceptSocket();
                        this.Engine.OnConnectionAccepted(new NetworkStream(accepted, true), accepted.RemoteEndPoint);
                    }
                }
                catch (SocketException)
                {
                }
            });
            thread.IsBackground = true;
            thread.Start();
        }

        public ServerEngine Engine { get; private set; }

        public int Port
        {
            get { return ((IPEndPoint)this.listener.LocalEndpoint).Port; }
        }

        public ESFramework.Passive.TransportConnection Logon(string userID)
        {
            ESFramework.Passive.TransportConnection client = new ESFramework.Passive.TransportConnection();
            // Logs on with the fixed password "pw". Failure throws with the user ID as its
            // message.
            if (client.Initialize(userID, "pw", "127.0.0.1", this.Port) != LogonResult.Succeed)
            {
                throw new InvalidOperationException(userID);
            }
            // Polls up to about two seconds until the engine shows the user online, so callers do
            // not race the registration.
            for (int i = 0; i < 100 && !this.Engine.UserManager.IsUserOnLine(userID); i++)
            {
                Thread.Sleep(20);
            }
            return client;
        }

        public void Dispose()
        {
            // Stopping the listener first ends the accept thread before the engine is disposed.
            this.listener.Stop();
            this.Engine.Dispose();
        }
    }
}
