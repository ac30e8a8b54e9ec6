/*
 * Server engine that accepts TCP connections through ConnectionListener, tracks them in
 * ConnectionMonitor and reads each one on its own background thread. Incoming messages go through
 * one MessageDispatcher, which is also handed to the UDP host. A connection's LoggedOn flag is set
 * when BasicController raises UserLoggedOn; until then only Logon messages are processed. Replies
 * go back on the connection the request came in on. Messages to a user are resolved to an endpoint
 * by UserSessionManager and then sent on that connection. The order of use is Initialize, then
 * Start, then Dispose, which stops listening and closes every connection.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using App.Connections.Monitoring;
using App.MessageFiltering;
using App.Networking;
using App.P2PSession.Handlers;
using App.TcpListening;
using App.Transport.Sessions;
using App.UserManagement;
using FileTransfers;
using Basic.Controllers;
using Basic.Server;
using ESBasic;
using ESPlus.Application.Basic;
using ESPlus.Application.P2PSession;
using MessageDispatch;
using MessageHeaders;
using Messages.Dispatch;
using Net.Connections;
using ProcessorCache;
using Protocol;
using Serialization.Bodies;
using ServerRouting;
using Sessions;

namespace ESFramework.Server
{
    /// <summary>
    /// 服务器引擎：构造时建好监听器、连接监视器、消息分派管道（BasicController、P2PMessageHandler、
    /// ServerFileController、ServerUserRouter）与用户管理器；Initialize后处理交来的连接，Start后开始监听。
    /// 每个连接按MessageHeader分帧接收；登录成功前只处理登录消息。消息经分派后应答发回原连接，登录成功后再把发送者绑定到该连接.
    /// 发给其他用户的消息按用户ID转发.
    /// </summary>
    internal class ServerEngine : IP2PNetwork, EngineDisposedArgs, IDisposable
    {
        /// <summary>
        /// A new GUID is created for each engine instance.
        /// </summary>
        private readonly string serverID = Guid.NewGuid().ToString();
        private readonly int port;
        /// <summary>
        /// 1024 * 1024 = 1048576 bytes, the cap passed to the UDP host and to the text-contract
        /// reader.
        /// </summary>
        private const int MaxMessageSize = 1024 * 1024;
        private readonly ContractFormatterBase formatter;
        private readonly ConnectionListener listener;
        private readonly ConnectionMonitor monitor = new ConnectionMonitor();
        private readonly UserSessionManager userManager = new UserSessionManager();
        private readonly BasicController basicController = new BasicController();
        private readonly MessageDispatcher dispatcher;
        /// <summary>
        /// Endpoints whose incoming messages are ignored. Entries are removed on disconnect, so a
        /// later connection from the same endpoint starts clean. Access is guarded by locking the
        /// set itself.
        /// </summary>
        private readonly HashSet<IPEndPoint> invalidConnections = new HashSet<IPEndPoint>();
        private IUdpClientHost udpServer;

        public event CbGeneric<MessageKind, Message> MessageReceived;
        public event CbGeneric<IPEndPoint, Message> MessageSent;
        public event CbGeneric<EngineDisposedArgs> EngineDisposed;
        public event CbGeneric<IPEndPoint, DisconnectedType> SomeOneDisconnected;
        public event CbGeneric<IPEndPoint, string, ClientType> ConnectionBound;

        /// <summary>
        /// contractFormat为NonFormat时以文本契约（ContractDescriptor）收发，否则以二进制契约.
        /// </summary>
        public ServerEngine(int port, ContractFormatKind contractFormat = ContractFormatKind.Stream)
        {
            this.port = port;
            // NonFormat selects text contracts; every other value selects binary.
            this.formatter = contractFormat == ContractFormatKind.NonFormat ? (ContractFormatterBase)new ContractDescriptor() : new StreamContractFormatter();
            this.userManager.SetEngine(this);

            this.basicController.MessageTypeRoom = new BasicMessageTypeRoom();
            this.basicController.UserManager = this.userManager;
            this.basicController.PlatformUserManager = this.userManager;
            this.basicController.MessageFactory = this.formatter;
            this.basicController.MessageSender = this;
            this.basicController.SubscribePushedOut();
            // This is what opens the logon gate: after a successful logon, the connection at that
            // address is flagged, and OnMessageReceived then lets its other messages through.
            this.basicController.UserLoggedOn += (userID, address) => this.monitor.GetConnection(address).LoggedOn = true;

            P2PMessageHandler p2pHandler = new P2PMessageHandler();
            p2pHandler.SetCodec(this.formatter);
            p2pHandler.SetMessageTypes(new P2PSessionMessageTypeRoom());
            p2pHandler.SetDispatcher(this);
            p2pHandler.SetUserManager(this.userManager);
            p2pHandler.SetPlatformUserManager(this.userManager);

            ServerFileController fileController = new ServerFileController { MessageHelper = this.formatter };
            fileController.SetSender(this);
            fileController.SetUserManager(this.userManager);
            // Pending file transfers for a user are cleaned up when the user manager reports that
            // the user is offline.
            this.userManager.SomeOneDisconnected += (user, type) => fileController.OnUserOffline(user.UserID);

            ServerUserRouter router = new ServerUserRouter();
            router.SetSender(this);

            // The handlers are listed in this order: basic, P2P, file, then routing to other
            // users.
            IMessageHandler[] handlers = { this.basicController, p2pHandler, fileController, router };
            this.dispatcher = new MessageDispatcher(new MessageProcessor { MessageSink = new ProcessorResolver(handlers) }, new MessageFilter());

            this.listener = new ConnectionListener(port, false, null);
            this.listener.SetConnectionTracker(this.monitor);
            this.listener.ConnectionAccepted += this.OnConnectionAccepted;
        }

        public string ServerID
        {
            get { return this.serverID; }
        }

        public UserSessionManager UserManager
        {
            get { return this.userManager; }
        }

        public BasicController BasicController
        {
            get { return this.basicController; }
        }

        public bool IsListening
        {
            get { return this.listener.GetIsListening(); }
        }

        public void Initialize()
        {
            this.userManager.Initialize();
        }

        public void Start()
        {
            this.monitor.ResetDetection();
            this.listener.Start();
            // UDP starts on the same port number, and only if the TCP listener actually began
            // listening.
            if (this.listener.GetIsListening())
            {
                this.StartUdp(this.port);
            }
        }

        /// <summary>
        /// 在同号的UDP端口上接收消息（如客户端询问其公网UDP端口），应答经UDP发回.
        /// </summary>
        internal void StartUdp(int udpPort)
        {
            this.udpServer = ConnectionFactory.CreateUdpClient();
            this.udpServer.Port = udpPort;
            this.udpServer.ContractHelper = this.formatter;
            // The format style is copied from the formatter, so UDP and TCP decode contracts the
            // same way.
            this.udpServer.ContractFormatStyle = this.formatter.ContractFormatStyle;
            this.udpServer.MaxMessageSize = MaxMessageSize;
            // UDP messages go to the same dispatcher and handlers; the logon gate in
            // OnMessageReceived is not on this path.
            this.udpServer.MessageDispatcher = this.dispatcher;
            this.udpServer.Initialize();
        }

        /// <summary>
        /// 接受一个连接：加入连接监视器，并在其自己的线程上接收消息直到断开.
        /// </summary>
        internal void OnConnectionAccepted(NetworkStream stream, EndPoint remote)
        {
            // The connection is added to the monitor before its thread starts, so it can be found
            // by address when its first logon is handled.
            HeaderedConnection connection = new HeaderedConnection(stream, (IPEndPoint)remote, MessageHeader.HeaderSize, this.OnMessageReceived);
            this.monitor.AddConnection(connection);
            Thread thread = new Thread(delegate ()
            {
                // Text contracts are read whole, each capped at MaxMessageSize; binary messages
                // are split into frames using the header.
                if (this.formatter is ContractDescriptor)
                {
                    connection.ReceiveContracts((ContractDescriptor)this.formatter, MaxMessageSize);
                }
                else
                {
                    connection.ReceiveMessages(connection.HeaderBuffer);
                }
                // When receiving ends, the connection is disconnected as NetworkInterrupted. If
                // CloseOneConnection already removed it, the identity check in Disconnect returns
                // early, so SomeOneDisconnected fires only once.
                this.Disconnect(connection, DisconnectedType.NetworkInterrupted);
            });
            thread.IsBackground = true;
            thread.Start();
        }

        private void OnMessageReceived(ClientConnection connection, Message msg)
        {
            lock (this.invalidConnections)
            {
                // Messages from invalidated endpoints are dropped before any processing.
                if (this.invalidConnections.Contains(connection.UserAddress))
                {
                    return;
                }
            }
            // LoggedOn is captured before Process because a successful Logon sets it during
            // processing; comparing the value before and after picks out the message that bound
            // the connection.
            bool loggedOn = connection.LoggedOn;
            if (!loggedOn && msg.Header.MessageType != this.basicController.MessageTypeRoom.Logon)
            {
                return;
            }
            Message response = this.dispatcher.Process(msg);
            if (response != null)
            {
                // The reply goes on the same connection, including the reply to a logon.
                this.Send(connection, response);
            }
            if (loggedOn)
            {
                // Raised only for connections that were already logged on, always with the kind
                // RequestToBind.
                this.MessageReceived?.Invoke(MessageKind.RequestToBind, msg);
            }
            else if (connection.LoggedOn)
            {
                // Example: a connection that is not logged on sends Logon, so loggedOn is false.
                // Process succeeds and the flag turns true, so ConnectionBound fires with the
                // header's UserID and ClientType. If the logon fails, neither event fires.
                this.ConnectionBound?.Invoke(connection.UserAddress, msg.Header.UserID, msg.Header.ClientType);
            }
        }

        private void Send(ClientConnection connection, Message msg)
        {
            connection.Send(msg.ToStream());
            // Raised after the connection's Send returns, with that connection's address.
            this.MessageSent?.Invoke(connection.UserAddress, msg);
        }

        private void SendToUser(string userID, Message msg)
        {
            // If the user manager returns no address, the message is dropped silently.
            IPEndPoint address = this.userManager.GetUserAddress(userID);
            if (address != null)
            {
                this.PostMessage(msg, address, ActionTypeOnChannelIsBusy.Continue);
            }
        }

        public void PostMessage(Message msg, IPEndPoint address, ActionTypeOnChannelIsBusy action)
        {
            // An endpoint with no tracked connection makes this do nothing.
            ClientConnection connection = this.monitor.GetConnection(address);
            if (connection != null)
            {
                this.Send(connection, msg);
            }
        }

        /// <summary>
        /// Every user-addressed overload, whether Post or Send, goes through SendToUser and then
        /// the endpoint overload, so all of them behave the same here.
        /// </summary>
        public void PostMessage(Message msg, ActionTypeOnChannelIsBusy action)
        {
            this.SendToUser(msg.Header.DestUserID, msg);
        }

        public void PostMessage(Message msg, string destUserID, ActionTypeOnChannelIsBusy action)
        {
            this.SendToUser(destUserID, msg);
        }

        public void SendMessage(Message msg, string destUserID, ActionTypeOnChannelIsBusy action)
        {
            this.SendToUser(destUserID, msg);
        }

        public void SendMessage(Message msg, ActionTypeOnChannelIsBusy action)
        {
            this.SendToUser(msg.Header.DestUserID, msg);
        }

        public void CloseOneConnection(IPEndPoint address, DisconnectedType reason)
        {
            ClientConnection connection = this.monitor.GetConnection(address);
            if (connection != null)
            {
                this.Disconnect(connection, reason);
            }
        }

        /// <summary>
        /// 此后不再处理该连接上收到的消息，但仍可向其发送.
        /// </summary>
        public void InvalidateConnection(IPEndPoint address)
        {
            // This only stops handling of incoming messages; sending still works, and the entry is
            // cleared on Disconnect.
            lock (this.invalidConnections)
            {
                this.invalidConnections.Add(address);
            }
        }

        private void Disconnect(ClientConnection connection, DisconnectedType reason)
        {
            // Locking the monitor makes the check and the removal atomic for threads that race to
            // disconnect the same connection. The identity check also keeps a newer connection on
            // the same endpoint from being removed.
            lock (this.monitor)
            {
                if (this.monitor.GetConnection(connection.UserAddress) != connection)
                {
                    return;
                }
                this.monitor.RemoveConnection(connection.UserAddress);
            }
            lock (this.invalidConnections)
            {
                this.invalidConnections.Remove(connection.UserAddress);
            }
            connection.NetStreamDisposed = true;
            // The event is raised outside both locks.
            this.SomeOneDisconnected?.Invoke(connection.UserAddress, reason);
        }

        public void Dispose()
        {
            // The listener stops first so no new connections arrive. UDP and the existing
            // connections close next, and EngineDisposed is raised last with this engine as its
            // argument.
            this.listener.Stop();
            this.listener.Dispose();
            this.udpServer?.Dispose();
            this.monitor.CloseAll();
            this.EngineDisposed?.Invoke(this);
        }
    }
}
