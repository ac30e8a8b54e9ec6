using System;
using App.P2P.Channels;
using ESBasic.Loggers;
using ESFramework;
using ESFramework.Passive;
using MessageDispatch;
using P2PSessions;
using Protocol;
using Serialization.Bodies;

namespace ESPlus.Application.P2PSession.Passive
{
    /// <summary>
    /// 客户端的P2P：Start建立P2PChannelManager，取得公网UDP端口后向服务器登记P2P地址；
    /// 收到另一用户的UDP探测即加入到它的通道，并经服务器通知对方，对方据此加入通道.
    /// </summary>
    internal class P2PControllerImpl : IP2PController, IMessageHandler, IDisposable
    {
        private readonly TransportConnection engine;
        private readonly P2PSessionContext session;
        private readonly P2PSessionMessageTypeRoom room;
        private readonly FileMessageHelper helper;
        private P2PChannelManager channelManager;

        public P2PControllerImpl(TransportConnection engine, P2PSessionContext session, P2PSessionMessageTypeRoom room, FileMessageHelper helper)
        {
            this.engine = engine;
            this.session = session;
            this.room = room;
            this.helper = helper;
        }

        /// <summary>
        /// 开始UDP；serverAddress为服务器的UDP地址，privateIP为本机地址.
        /// </summary>
        public void Start(AgileIPE serverAddress, string privateIP)
        {
            this.channelManager = new P2PChannelManager(serverAddress, this.engine, this.room, false, new EmptyAgileLogger());
            this.channelManager.PublicUdpPortReceived += delegate
            {
                this.session.SendLogon(new P2PAddress { PublicIP = this.channelManager.myPublicIP, PrivateIP = privateIP, PublicUdpPort = this.channelManager.GetPublicUdpPort(), PrivateUdpPort = this.channelManager.LocalPortBinding });
            };
            this.channelManager.StartUdp(this.engine.CurrentUserID, this.session.GetPublicEndPoint().Address.ToString());
        }

        public P2PChannelManager GetTransceiverForApi()
        {
            return this.channelManager;
        }

        /// <summary>
        /// 向服务器取得该用户的P2P地址并探测之.
        /// </summary>
        public void P2PConnect(string userID)
        {
            this.channelManager.ConnectIfMissing(this.session.GetUserData(userID));
        }

        public P2PChannelState GetP2PChannelState(string userID)
        {
            return this.channelManager?.GetP2PChannelState(userID);
        }

        public bool IsP2PChannelExist(string userID)
        {
            return this.channelManager != null && this.channelManager.IsP2PChannelExist(userID);
        }

        public bool SendMessage(string userID, Message msg, bool post, ActionTypeOnChannelIsBusy action)
        {
            return this.channelManager != null && this.channelManager.SendMessage(userID, msg, post, action);
        }

        public bool CanProcess(int messageType)
        {
            return messageType == this.room.P2PUdpProbe || messageType == this.room.ReceiveUdpP2PProbe;
        }

        public Message ProcessMessage(Message msg)
        {
            if (msg.Header.MessageType == this.room.P2PUdpProbe)
            {
                AgileIPE stackIPE = this.helper.DeserializeBody<P2PUdpProbeContract>(msg).ReceiverIPE;
                AgileIPE availableIPE = new AgileIPE(msg.SourceAddress);
                this.channelManager.AddChannel(msg.Header.UserID, stackIPE, availableIPE);
                this.session.SendProbeNotify(msg.Header.UserID, stackIPE, availableIPE);
            }
            else
            {
                ReceiveP2PProbeNotifyContract notify = this.helper.DeserializeBody<ReceiveP2PProbeNotifyContract>(msg);
                this.channelManager.AddChannel(msg.Header.UserID, notify.StackIPE, notify.StackIPE);
            }
            return null;
        }

        public void Dispose()
        {
            this.channelManager?.DisposeUdpClient();
        }
    }
}
