/*
 * Client engine that connects to the server over TCP, logs on and then sends heartbeats on a timer
 * and starts the P2P controller. A background thread splits incoming bytes into messages using
 * MessageHeader and feeds each one through MessageDispatcher into PassiveMessageDispatcher. That
 * dispatcher hands the registered reply types to ResponseManager and everything else to its
 * processors. Outgoing messages pass through the IChannel members: Send tries the P2P channel
 * first and falls back to the server TCP stream. All writes to the stream are serialized by a lock
 * on the stream. Initialize must run before anything is sent, because the stream and the connected
 * flag are only set there.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using App.MessageFiltering;
using App.Networking;
using Basic.Controllers;
using Callbacks;
using ConnectionNotices;
using CustomizeSending;
using Dispatching;
using FileSizing;
using ESBasic;
using ESBasic.Loggers;
using ESPlus.Application;
using ESPlus.Application.Basic;
using ESPlus.Application.Basic.Passive;
using ESPlus.Application.CustomizeInfo;
using ESPlus.Application.CustomizeInfo.Passive;
using ESPlus.Application.FileTransfering.Passive;
using ESPlus.Application.P2PSession;
using ESPlus.Application.P2PSession.Passive;
using MessageDispatch;
using MessageHeaders;
using Messages.Dispatch;
using Messaging;
using Net.Connections;
using P2PSessions;
using ProcessorCache;
using Protocol;
using Room;
using Serialization.Bodies;
using Sessions;

namespace ESFramework.Passive
{
    /// <summary>
    /// 客户端引擎：连接服务器并登录，定时发送心跳；收到的消息经消息管道交给PassiveMessageDispatcher，
    /// 应答交给ResponseManager，其余交给BasicMessageRouter与CustomizeInfoReceiver.
    /// 应用经BasicOutter与CustomizeOutter发出请求与信息，经事件收到信息及被挤掉、被踢出的通知.
    /// </summary>
    public class TransportConnection : IChannel, IDisposable
    {
        /// <summary>
        /// A single formatter instance is shared by every component wired up in the constructor, so
        /// all of them read and write the same contract format.
        /// </summary>
        private readonly ContractFormatterBase formatter;
        private readonly BasicMessageTypeRoom basicTypes = new BasicMessageTypeRoom();
        private readonly CustomizeMessageTypeRoom customizeTypes = new CustomizeMessageTypeRoom();
        private readonly P2PSessionMessageTypeRoom p2pTypes = new P2PSessionMessageTypeRoom();
        private readonly ResponseManager responseManager = new ResponseManager();
        private readonly PassiveMessageDispatcher passiveDispatcher = new PassiveMessageDispatcher();
        private readonly MessageDispatcher dispatcher;
        private readonly RoomClient roomClient = new RoomClient();
        private readonly CustomizeSender customizeSender = new CustomizeSender();
        private readonly CustomizeInfoReceiver customizeReceiver;
        private readonly P2PSessionContext p2pSession;
        private readonly P2PControllerImpl p2pController;
        private readonly ClientFileController fileController;
        private TcpClient tcpClient;
        private Timer heartBeatTimer;
        /// <summary>
        /// The flag is null before Initialize, true once connected and false after the session
        /// closes; SendMessage writes only while it is exactly true.
        /// </summary>
        private bool? connected;

        /// <summary>
        /// 与服务器之间的网络流.
        /// </summary>
        protected NetworkStream socket;

        /// <summary>
        /// 服务器的地址，即收到的消息的来源.
        /// </summary>
        protected IPEndPoint _serverAddress;

        protected IAgileLogger log = new EmptyAgileLogger();

        /// <summary>
        /// 按ContractFormatStyle建立契约格式：二进制为StreamContractFormatter，文本为ContractDescriptor.
        /// </summary>
        public TransportConnection()
        {
            // The constructor reads the virtual ContractFormatStyle, so an override runs before
            // the derived constructor body; it must return a constant. NonFormat selects
            // ContractDescriptor, and any other value selects StreamContractFormatter.
            this.formatter = this.ContractFormatStyle == ContractFormatKind.NonFormat ? (ContractFormatterBase)new ContractDescriptor() : new StreamContractFormatter();
            this.roomClient.SetMessageTypes(this.basicTypes);
            this.roomClient.SetTransport(this.formatter);
            this.roomClient.SetChannel(this);
            // When roomClient raises Closing, the whole engine is disposed.
            this.roomClient.Closing += this.Dispose;

            BasicMessageRouter basicRouter = new BasicMessageRouter();
            basicRouter.SetMessageTypes(this.basicTypes);
            basicRouter.SetHelper(this.formatter);
            basicRouter.SetTransceiver(this);
            basicRouter.SetNotifier(this.roomClient);

            this.customizeSender.SetMessageTypeRoom(this.customizeTypes);
            this.customizeSender.SetTransport(this.formatter);
            this.customizeSender.SetChannel(this);
            this.customizeReceiver = new CustomizeInfoReceiver(this.customizeTypes, this.formatter);

            this.p2pSession = new P2PSessionContext(this, this.formatter, this.p2pTypes);
            this.p2pController = new P2PControllerImpl(this, this.p2pSession, this.p2pTypes, this.formatter);
            this.fileController = new ClientFileController(this) { MessageHelper = this.formatter };
            this.fileController.TransferManager.SetSendingParasProvider(new P2PChannelAdapter(this.p2pController));

            // These ten types are replies to queries this client sends. They are registered with
            // the dispatcher as direct types, alongside the ResponseManager that is set further
            // down.
            int[] replyTypes = { this.basicTypes.Logon, this.basicTypes.PingAck, this.basicTypes.GetMyIPE, this.basicTypes.GetUserIPE, this.basicTypes.GetAllOnlineUsers,
                this.basicTypes.QueryOnline, this.p2pTypes.ReqUserData, this.p2pTypes.GetMyPublicIPE, this.customizeTypes.Ack, this.customizeTypes.Response };
            foreach (int replyType in replyTypes)
            {
                this.passiveDispatcher.AddDirectType(replyType);
            }
            // Processor order as given: basic routing, customize info, P2P, then files.
            this.passiveDispatcher.SetProcessors(new IMessageHandler[] { basicRouter, this.customizeReceiver, this.p2pController, this.fileController });
            this.passiveDispatcher.SetResponseManager(this.responseManager);
            this.passiveDispatcher.SetTransceiver(this);
            // The same dispatcher does inbound processing in HandleMessage and outbound filtering
            // in SendMessage, so the MessageFilter applies in both directions.
            this.dispatcher = new MessageDispatcher(new MessageProcessor { MessageSink = new ProcessorResolver(this.passiveDispatcher) }, new MessageFilter());
        }

        /// <summary>
        /// 收到自定义信息（含拼齐的大块数据）.
        /// </summary>
        public event CbGeneric<Information> InformationReceived
        {
            // The accessors forward to the receiver, so handlers attach to it directly rather than
            // to this object.
            add { this.customizeReceiver.InformationReceived += value; }
            remove { this.customizeReceiver.InformationReceived -= value; }
        }

        /// <summary>
        /// 同一帐号在别处登录，本连接被挤掉.
        /// </summary>
        public event CbGeneric BeingPushedOut
        {
            add { this.roomClient.BeingPushedOut += value; }
            remove { this.roomClient.BeingPushedOut -= value; }
        }

        /// <summary>
        /// Forwards to roomClient, like BeingPushedOut; it is raised when the server kicks this
        /// user out.
        /// </summary>
        public event CbGeneric BeingKickedOut
        {
            add { this.roomClient.BeingKickedOut += value; }
            remove { this.roomClient.BeingKickedOut -= value; }
        }

        /// <summary>
        /// 应答对方的查询；抛出异常时对方收到HandingException.
        /// </summary>
        public Func<Information, byte[]> QueryHandler
        {
            // Write-only; the handler is stored on the customize receiver, which calls it for
            // incoming queries.
            set { this.customizeReceiver.QueryHandler = value; }
        }

        public string CurrentUserID { get; private set; }

        public IBasicOutter BasicOutter
        {
            get { return this.roomClient; }
        }

        public ICustomizeOutter CustomizeOutter
        {
            get { return this.customizeSender; }
        }

        public IFileOutter FileOutter
        {
            get { return this.fileController; }
        }

        /// <summary>
        /// 心跳间隔，默认10秒.
        /// </summary>
        public int HeartBeatSpanInSecs { get; set; } = 10;

        /// <summary>
        /// 连接服务器并登录；登录成功后开始发送心跳，并开始UDP以便建立P2P通道（服务器的UDP端口与TCP端口同号）.
        /// </summary>
        public LogonResult Initialize(string userID, string password, string serverIP, int port)
        {
            // The user ID is given to every component before connecting, so they know the session
            // before the first message can arrive.
            this.CurrentUserID = userID;
            this.roomClient.SetSession(userID);
            this.customizeSender.SetChannelName(userID);
            this.p2pSession.SetSessionKey(userID);
            this.fileController.Initialize(userID);

            this.tcpClient = new TcpClient();
            // Connect blocks and throws if the server cannot be reached; the user ID has already
            // been stored by then.
            this.tcpClient.Connect(serverIP, port);
            this.socket = this.tcpClient.GetStream();
            this._serverAddress = (IPEndPoint)this.tcpClient.Client.RemoteEndPoint;
            this.connected = true;
            // The dispatcher and the receive thread are started before Logon is sent, because the
            // logon reply arrives through that thread.
            this.passiveDispatcher.Start();
            this.StartReceive();

            LogonResult result = this.roomClient.Logon(userID, password).LogonResult;
            if (result == LogonResult.Succeed)
            {
                // The value is converted to milliseconds and used as both due time and period:
                // with the default of 10, the first heartbeat goes 10000 ms after logon and then
                // every 10000 ms.
                int span = this.HeartBeatSpanInSecs * 1000;
                this.heartBeatTimer = new Timer(state => this.roomClient.SendHeartBeatMessage(), null, span, span);
                // P2P is started with the server's TCP endpoint and with this side's local TCP
                // address as the private IP.
                this.p2pController.Start(new AgileIPE((IPEndPoint)this.tcpClient.Client.RemoteEndPoint), ((IPEndPoint)this.tcpClient.Client.LocalEndPoint).Address.ToString());
            }
            // On any result other than Succeed, no timer or P2P is started, but the TCP connection
            // and the receive thread stay open.
            return result;
        }

        /// <summary>
        /// 经服务器取得该用户的P2P地址并以UDP探测之；通道打通后，发给该用户的消息优先经P2P通道.
        /// </summary>
        public void P2PConnect(string userID)
        {
            this.p2pController.P2PConnect(userID);
        }

        /// <summary>
        /// 契约的格式；文本契约的引擎（MessageReceiver）覆盖之.
        /// </summary>
        public virtual ContractFormatKind ContractFormatStyle
        {
            get { return ContractFormatKind.Stream; }
        }

        /// <summary>
        /// 在自己的线程上按MessageHeader分帧接收，直到连接断开.
        /// </summary>
        protected virtual void StartReceive()
        {
            // The source endpoint passed to the callback is ignored; every framed message goes to
            // HandleMessage on the receive thread.
            HeaderedConnection connection = new HeaderedConnection(this.socket, this._serverAddress, MessageHeader.HeaderSize, (source, msg) => this.HandleMessage(msg));
            Thread thread = new Thread(delegate ()
            {
                connection.ReceiveMessages(connection.HeaderBuffer);
                // ReceiveMessages returns when the connection ends; the stream is then closed and
                // the flag set to false, and nothing reconnects.
                this.OnSessionCloseInCatch(this.socket, true);
            });
            // A background thread does not keep the process alive after the application's
            // foreground threads exit.
            thread.IsBackground = true;
            thread.Start();
        }

        /// <summary>
        /// 收到的消息经消息管道交给处理器，应答发回服务器.
        /// </summary>
        internal void HandleMessage(Message msg)
        {
            // Process runs the filter and the processors synchronously on the receive thread. A
            // non-null reply is written back over the server TCP stream, never over P2P.
            Message response = this.dispatcher.Process(msg);
            if (response != null)
            {
                this.Write(response.ToStream());
            }
        }

        private void Write(byte[] data)
        {
            // Any exception from the write is swallowed, so callers such as SendMessage report
            // true even if the bytes were not sent.
            try
            {
                // The lock keeps receive-thread replies and application sends from interleaving
                // bytes of two messages on the stream.
                lock (this.socket)
                {
                    this.socket.Write(data, 0, data.Length);
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// 会话结束：关闭网络流；peerClosed表示由对方或网络结束.
        /// </summary>
        protected void OnSessionCloseInCatch(NetworkStream stream, bool peerClosed)
        {
            // The flag is cleared before the stream closes, so SendMessage stops writing from this
            // point; peerClosed is not read here.
            this.connected = false;
            stream.Close();
        }

        /// <summary>
        /// 因收到无法解析的契约而结束会话.
        /// </summary>
        private protected void OnSessionClose(IPEndPoint serverAddress, MessageModel.ParseStatus status)
        {
            // This only logs, with an empty first argument, the parse status and the server
            // address; it closes nothing.
            this.log.Log("", status.ToString(), serverAddress.ToString(), ErrorLevel.Standard);
        }

        /// <summary>
        /// Set only as the last step of Dispose.
        /// </summary>
        internal bool Disposed { get; private set; }

        internal P2PControllerImpl P2PController
        {
            get { return this.p2pController; }
        }

        internal IContractSerializer ContractHelper
        {
            get { return this.formatter; }
        }

        /// <summary>
        /// 1024 * 1024 = 1048576 bytes.
        /// </summary>
        internal int MaxMessageSize { get; set; } = 1024 * 1024;

        internal IMessageDispatcher MessageDispatcher
        {
            get { return this.dispatcher; }
        }

        /// <summary>
        /// 8 * 1024 = 8192 bytes, the same as the send size below.
        /// </summary>
        internal int SocketReceiveBuffSize { get; set; } = 8 * 1024;

        internal int SocketSendBuffSize { get; set; } = 8 * 1024;

        /// <summary>
        /// Exposes the tri-state flag: null before Initialize.
        /// </summary>
        bool? IChannel.Connected
        {
            get { return this.connected; }
        }

        ResponseManager IChannel.ResponseManager
        {
            get { return this.responseManager; }
        }

        bool IChannel.Send(Message msg, bool post, ActionTypeOnChannelIsBusy action)
        {
            // The server path runs only when the P2P send returns false, because ||
            // short-circuits.
            return this.p2pController.SendMessage(msg.Header.DestUserID, msg, post, action) || ((IChannel)this).SendMessage(msg, post, action);
        }

        bool IChannel.SendMessage(Message msg, bool post, ActionTypeOnChannelIsBusy action)
        {
            // Returns false if the outbound filter drops the message by returning null, or if the
            // engine has not connected yet or has closed.
            Message piped = this.dispatcher.MessagePipe.FilterOutbound(msg);
            if (piped == null || this.connected != true)
            {
                return false;
            }
            this.Write(piped.ToStream());
            return true;
        }

        bool IChannel.SendByP2PChannel(Message msg, ActionTypeOnNoP2PChannel noChannelAction, bool post, string destUserID, ActionTypeOnChannelIsBusy action)
        {
            // Goes through P2P only, with no server fallback; a false result is passed straight
            // back.
            return this.p2pController.SendMessage(destUserID, msg, post, action);
        }

        bool IChannel.IsP2PChannelExist(string userID)
        {
            return this.p2pController.IsP2PChannelExist(userID);
        }

        Message IChannel.QueryBlocking(Message request, int replyType)
        {
            ((IChannel)this).Send(request, false, ActionTypeOnChannelIsBusy.Continue);
            // The request may go by P2P or by server, and then this blocks in PickupResponse,
            // keyed by replyType and the request's MessageID.
            return this.responseManager.PickupResponse(replyType, request.Header.MessageID);
        }

        void IChannel.Query(Message request, int replyType, ResponseHandler callback, object state)
        {
            // The callback is registered before sending, so a reply that arrives quickly still
            // finds its entry.
            this.responseManager.AddCallback(replyType, request.Header.MessageID, callback, state);
            ((IChannel)this).Send(request, false, ActionTypeOnChannelIsBusy.Continue);
        }

        void IChannel.PostReq(Message request, ResponseHandler callback)
        {
            if (callback != null)
            {
                // The callback is keyed by the request's own MessageType, not a separate reply
                // type. Unlike Query, the send goes straight to the server with post set to true
                // and skips P2P.
                this.responseManager.AddCallback(request.Header.MessageType, request.Header.MessageID, callback, null);
            }
            ((IChannel)this).SendMessage(request, true, ActionTypeOnChannelIsBusy.Continue);
        }

        public void Dispose()
        {
            // The heartbeat stops first so no new sends start, then the components are disposed
            // and the TCP client closes last. The null-conditional calls allow Dispose before
            // Initialize.
            this.heartBeatTimer?.Dispose();
            this.fileController.ClearAll();
            this.p2pController.Dispose();
            this.passiveDispatcher.Dispose();
            this.responseManager.Dispose();
            this.tcpClient?.Close();
            this.Disposed = true;
        }
    }
}
