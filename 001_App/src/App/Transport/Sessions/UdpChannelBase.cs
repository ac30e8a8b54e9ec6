/*
 * Carries messages over UDP, optionally through the reliable layer. Initialize binds the socket
 * through the subclass, records its port, attaches the receive handler to either the reliable
 * client or the raw socket, starts the socket, and starts a background thread that raises
 * MessageReceived for queued messages in arrival order. Each received datagram is parsed according
 * to the contract style, queued for that thread and also handed to MessageDispatcher on the
 * receiving thread, with any reply sent back to the sender. IUdpClientHost lists the members a P2P
 * channel manager uses, and ConnectionFactory creates the concrete client.
 */
using System;
using System.Collections.Concurrent;
using System.Net;
using System.Threading;
using App.Networking;
using ChannelValidation;
using ESBasic;
using ESBasic.Loggers;
using ESFramework;
using ESFramework.Engine.Udp.EnhancedP2P;
using MessageHeaders;
using Messages;
using Messaging;
using Protocol;
using Serialization.Bodies;
using UdpTransport;

namespace App.Transport.Sessions
{
    /// <summary>
    /// UDP上收发消息：Initialize绑定套接字（UseEnhancedUdp时其上建可靠UDP）。收到的数据报按契约格式解析
    /// （文本契约经DatagramValidator），消息在自己的线程上
    /// 依次引发MessageReceived，并在接收线程上经MessageDispatcher处理，应答发回来源.
    /// </summary>
    internal abstract class UdpChannelBase : IDisposable
    {
        /// <summary>
        /// Hands messages from the receive callback to the event thread; CompleteAdding in Dispose
        /// ends that thread's loop.
        /// </summary>
        private readonly BlockingCollection<Message> receivedMessages = new BlockingCollection<Message>();
        private UdpSocketChannel socket;

        public event CbGeneric<Message> MessageReceived;

        public int Port { get; set; }

        public IPAddress IPAddress { get; set; }

        public ContractFormatKind ContractFormatStyle { get; set; }

        public IContractSerializer ContractHelper { get; set; }

        public IAgileLogger EsfLogger { get; set; } = new EmptyAgileLogger();

        public int MaxMessageSize { get; set; }

        public IMessageDispatcher MessageDispatcher { get; set; }

        public int SocketReceiveBuffSize { get; set; }

        public int SocketSendBuffSize { get; set; }

        public bool UseEnhancedUdp { get; set; }

        /// <summary>
        /// Set only by Initialize when UseEnhancedUdp is true; SendMessage chooses its path
        /// according to whether this is null.
        /// </summary>
        public ReliableUdpClient EnhancedUdpClient { get; private set; }

        protected abstract UdpSocketChannel BindUdpClient();

        public void Initialize()
        {
            // UseEnhancedUdp must be set before this call, and ContractFormatStyle, ContractHelper
            // and MaxMessageSize before data arrives; Port is overwritten with the bound socket's
            // port.
            this.socket = this.BindUdpClient();
            this.Port = this.socket.Port;
            if (this.UseEnhancedUdp)
            {
                this.EnhancedUdpClient = new ReliableUdpClient(this.socket);
                // The reliable client subscribes to the raw socket itself, so with it in place
                // only deduplicated payloads reach OnDataReceived.
                this.EnhancedUdpClient.DataReceived += this.OnDataReceived;
            }
            else
            {
                this.socket.DatagramReceived += this.OnDataReceived;
            }
            this.socket.Start();
            // A single consumer thread keeps MessageReceived calls sequential and off the socket's
            // receive path.
            Thread thread = new Thread(delegate ()
            {
                foreach (Message msg in this.receivedMessages.GetConsumingEnumerable())
                {
                    this.MessageReceived?.Invoke(msg);
                }
            });
            thread.IsBackground = true;
            thread.Start();
        }

        private void OnDataReceived(byte[] data, IPEndPoint remote)
        {
            Message msg;
            if (this.ContractFormatStyle == ContractFormatKind.NonFormat)
            {
                // A new validator is made for each datagram, and ContractHelper must be a
                // ContractDescriptor for the cast; a null result drops the datagram.
                msg = new DatagramValidator((ContractDescriptor)this.ContractHelper, this.MaxMessageSize, "").ValidateDatagram(remote, data)?.Message;
            }
            else
            {
                // Binary style: a missing header drops the datagram, and the body starts
                // HeaderLength bytes in.
                MessageHeader header = MessageHeader.FromStream(data, 0);
                msg = header == null ? null : new ContractPacket(header, data, header.HeaderLength, remote);
            }
            if (msg == null)
            {
                return;
            }
            // Queued before dispatching so that both consumers see the message; they run on
            // different threads with no ordering between them.
            this.receivedMessages.Add(msg);
            Message response = this.MessageDispatcher?.Process(msg);
            if (response != null)
            {
                this.SendMessage(response, remote);
            }
        }

        public void SendMessage(Message msg, IPEndPoint remote)
        {
            if (this.EnhancedUdpClient != null)
            {
                this.EnhancedUdpClient.Send(msg.ToStream(), remote);
            }
            else
            {
                this.socket.Send(msg.ToStream(), remote);
            }
        }

        /// <summary>
        /// Same as SendMessage; posting and sending are not told apart here.
        /// </summary>
        public void PostMessage(Message msg, IPEndPoint remote)
        {
            this.SendMessage(msg, remote);
        }

        public void Dispose()
        {
            this.EnhancedUdpClient?.Dispose();
            this.socket?.Dispose();
            // Lets the event thread finish once the queued messages are drained.
            this.receivedMessages.CompleteAdding();
        }
    }

    /// <summary>
    /// P2P通道管理器所用的UDP客户端.
    /// </summary>
    internal interface IUdpClientHost
    {
        int Port { get; set; }

        ContractFormatKind ContractFormatStyle { set; }

        IContractSerializer ContractHelper { get; set; }

        IAgileLogger EsfLogger { set; }

        int MaxMessageSize { set; }

        IMessageDispatcher MessageDispatcher { set; }

        int SocketReceiveBuffSize { set; }

        int SocketSendBuffSize { set; }

        bool UseEnhancedUdp { set; }

        ReliableUdpClient EnhancedUdpClient { get; }

        event CbGeneric<Message> MessageReceived;

        void Initialize();

        bool SendMessageToClient(IPEndPoint remote, Message msg, ActionTypeOnChannelIsBusy actionType);

        bool PostMessageToClient(IPEndPoint remote, Message msg, ActionTypeOnChannelIsBusy actionType);

        void Dispose();
    }

    internal static class ConnectionFactory
    {
        public static IUdpClientHost CreateUdpClient()
        {
            return new UdpChannelClient();
        }
    }
}
