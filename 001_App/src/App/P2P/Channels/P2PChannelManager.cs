/*
 * Manages UDP peer-to-peer channels, keyed by destination user ID. StartUdp must run before any
 * method that uses the UDP client. It builds the client from the master TransportConnection's
 * settings and asks the P2P server for this machine's public UDP port. The reply arrives in
 * OnMessageReceived, which stores the port and raises PublicUdpPortReceived. ConnectTo probes a
 * peer's private and/or public endpoint. AddChannel records a channel and raises P2PChannelOpened.
 * CloseChannel and the UDP session-close callback remove a channel and raise P2PChannelClosed.
 * Sending, busy checks and closing all use the endpoint stored in the channel's state.
 */
using System;
using ESBasic.ObjectManagement.Managers;
using System.Collections.Generic;
using System.Net;
using App.Transport.Sessions;
using ESFramework.Passive;
using ESFramework;
using ESFramework.Core;
using ESFramework.Engine.Udp.EnhancedP2P;
using ESBasic;
using ESPlus.Application.P2PSession;
using ESPlus.Application.P2PSession.Passive;
using P2P;
using Serialization.Bodies;
using App.Contracts;

namespace App.P2P.Channels
{
     class P2PChannelManager : ISessionPolicy, IP2PChannelManager
    {
          bool securityLogEnabled;
          AgileIPE p2pServerAddress;
          IUdpClientHost udpClient;
          string currentUserID;
          public string myPublicIP;
          /// <summary>
          /// Maps destination user ID to channel state. Entries are added only by AddChannel and
          /// removed by CloseChannel, OnUdpSessionClosed or ResetChannels.
          /// </summary>
          ObjectManager<string, P2PChannelState> channelManager;
          CbGeneric publicUdpPortReceived;
          TransportConnection masterEngine;
          /// <summary>
          /// Copied into each new state's Enabled flag in AddChannel. SendMessage refuses to send
          /// on a disabled channel.
          /// </summary>
          bool enableChannelWhenEstablished = true;
          P2PSessionMessageTypeRoom messageTypeRoom=null;
          ESBasic.Loggers.IAgileLogger logger = new ESBasic.Loggers.EmptyAgileLogger();
          /// <summary>
          /// Stays 0 until a public-port reply arrives, and ResetChannels sets it back to 0.
          /// </summary>
          int publicUdpPort=0;
         
          public P2PChannelManager(AgileIPE _p2PServerAddress, TransportConnection masterEngine, P2PSessionMessageTypeRoom room, bool _securityLogEnabled, ESBasic.Loggers.IAgileLogger logger)
        {
            this.channelManager = new ObjectManager<string, P2PChannelState>();
            // No-op handlers are attached here so that AddChannel, CloseChannel and
            // OnUdpSessionClosed can raise these events without a null delegate.
            this.P2PChannelOpened += IgnoreChannelOpened;
            this.P2PChannelClosed += IgnoreChannelClosed;
            
            this.p2pServerAddress = _p2PServerAddress;
            this.masterEngine = masterEngine;
            this.messageTypeRoom = room;
            this.securityLogEnabled = _securityLogEnabled;
            // Stores the argument as given, even null. Only SetLogger swaps null for an empty
            // logger.
            this.logger = logger;
        }

          public event CbGeneric<P2PChannelState> P2PChannelOpened;
          public event CbGeneric<P2PChannelState> P2PChannelClosed;
          public event CbGeneric PublicUdpPortReceived
          {
              // Forwards to the private delegate, which OnMessageReceived checks for null before
              // invoking.
              add { this.publicUdpPortReceived += value; }
              remove { this.publicUdpPortReceived -= value; }
          }

          public void SetMasterEngine(TransportConnection engine)
          {
              this.masterEngine = engine;
          }

          public bool EnableChannelWhenEstablished
          {
              get { return this.enableChannelWhenEstablished; }
              set { this.enableChannelWhenEstablished = value; }
          }

          public void SetRoom(P2PSessionMessageTypeRoom room)
          {
              this.messageTypeRoom = room;
          }

          public void SetLogger(ESBasic.Loggers.IAgileLogger value)
          {
              this.logger = (value == null) ? new ESBasic.Loggers.EmptyAgileLogger() : value;
          }

        //取得本地UDP服务的监听端口
          public int LocalPortBinding
          {
              // Reads the client created by StartUdp, so this property is usable only after
              // StartUdp.
              get { return this.udpClient.Port; }
          }

          public int GetPublicUdpPort()
          {
              return this.publicUdpPort;
          }

          public ReliableUdpClient GetEnhancedUdpClient()
          {
              return udpClient.EnhancedUdpClient;
          }

          /// <summary>
          /// userID becomes the sender ID and publicIP the public IP that ConnectTo compares with peers. Only
          /// the first call builds the client; every call sends the port request again.
          /// </summary>
          public void StartUdp(string userID, string publicIP)
        {
            this.currentUserID = userID;
            this.myPublicIP = publicIP;

            //如果为空，说明是第一次开始
            if (udpClient == null)
            {
                udpClient = ConnectionFactory.CreateUdpClient();

                // The client copies the master engine's contract format, helper, dispatcher and
                // buffer sizes. masterEngine must therefore be set before the first StartUdp.
                // SendProbe and OnMessageReceived cast these helpers to FileMessageHelper.
                udpClient.ContractFormatStyle = masterEngine.ContractFormatStyle;
                udpClient.ContractHelper = masterEngine.ContractHelper;
                udpClient.EsfLogger = this.logger;
                udpClient.MaxMessageSize = masterEngine.MaxMessageSize;
                udpClient.MessageDispatcher = masterEngine.MessageDispatcher;
                udpClient.Port = 0;
                udpClient.SocketReceiveBuffSize = masterEngine.SocketReceiveBuffSize;
                udpClient.SocketSendBuffSize = masterEngine.SocketSendBuffSize;
                udpClient.UseEnhancedUdp = true;//使用增强UDp

                udpClient.MessageReceived += new CbGeneric<Protocol.Message>(OnMessageReceived);

                udpClient.Initialize();
                udpClient.EnhancedUdpClient.SecurityLogEnabled = this.securityLogEnabled;
                // This callback is how channels are dropped when the remote UDP session ends.
                udpClient.EnhancedUdpClient.UdpSessionClosed += new CbGeneric<IPEndPoint, SessionClosedCause>(OnUdpSessionClosed);
            }

            this.SendPublicUdpPortRequest();
        }
          void SendPublicUdpPortRequest()
          {
              // Without a server address no request is sent, and publicUdpPort keeps its current
              // value.
              if (this.p2pServerAddress == null)
              {
              }
              else
              {
                  FileMessageHelper helper = (FileMessageHelper)this.masterEngine.ContractHelper;
                  // The request carries no body, only the sender ID and the GetMyPublicUdpPort
                  // message type. The fourth argument fills the slot that SendProbe uses for the
                  // destination user ID.
                  Protocol.Message requestMessage = helper.Serialize<IRequestMarker>(this.currentUserID, this.messageTypeRoom.GetMyPublicUdpPort, null, TextCodec.DecodeBase64Unicode("XwAwAA=="));
                  // Three copies raise the chance that one datagram reaches the server. Every
                  // reply that arrives is handled, so PublicUdpPortReceived can fire more than
                  // once.
                  for (int i = 0; i < 3; i++)
                  {
                      udpClient.SendMessageToClient(this.p2pServerAddress.IPEndPoint, requestMessage, ActionTypeOnChannelIsBusy.Continue);
                  }
              }
          }

        /// <summary>
        ///UDP会话结束
        /// </summary>
        /// <param name="remote"></param>
          void OnUdpSessionClosed(IPEndPoint remote, SessionClosedCause cause)
        {
                // Linear search over all channels for the first state whose DestIPE equals the
                // closed endpoint.
                string destUserid = null;
                foreach (P2PChannelState state in channelManager.GetAll())
                {
                    if (state.DestIPE.Equals(new AgileIPE(remote)))
                    {
                        destUserid = state.DestUserID;
                        break;
                    }
                }

                // A closed session that matches no channel is ignored. One example is the server
                // session closed in OnMessageReceived, unless a channel happens to use that
                // endpoint.
                if (destUserid != null)//处理
                {
                    P2PChannelState state = channelManager.Get(destUserid);
                    channelManager.Remove(destUserid);
                    this.P2PChannelClosed.Invoke(state);
                }
          }

        //监听UDP数据报消息的到来
          void OnMessageReceived(Protocol.Message msg)
          {
              try
              {
                  // Only the public-port reply is handled here. Other message types fall through
                  // with no action.
                  if (msg.Header.MessageType == this.messageTypeRoom.GetMyPublicUdpPort)
                  {
                      FileMessageHelper helper = (FileMessageHelper)masterEngine.ContractHelper;
                      ResPublicUdpPortContract contract = helper.DeserializeBody<ResPublicUdpPortContract>(msg);
                      // The port is stored before the event fires, so handlers can read it through
                      // GetPublicUdpPort.
                      publicUdpPort = contract.PublicUdpPort;
                      if (this.publicUdpPortReceived != null)
                      {
                          this.publicUdpPortReceived();
                      }

                      System.Threading.Thread.Sleep(2000);//过2秒关闭UDP环境，确保返回即可。
                      // Closing the server session raises OnUdpSessionClosed, which finds no
                      // channel for that endpoint in the usual case.
                      GetEnhancedUdpClient().CloseUdpSession(p2pServerAddress.IPEndPoint);
                  }
              }
              catch (Exception ee)
              {
                  // Any exception in handling the reply is logged at high level and not rethrown.
                  this.logger.Log(ee, TextCodec.DecodeBase64Unicode("RQBTAFAAbAB1AHMALgBBAHAAcABsAGkAYwBhAHQAaQBvAG4ALgBQADIAUABTAGUAcwBzAGkAbwBuAC4AUABhAHMAcwBpAHYAZQAuAFUAZABwAC4AVQBkAHAAQwBoAGEAbgBuAGUAbABNAGEAbgBhAGcAZQByAC4AdQBkAHAAUwBlAHIAdgBlAHIARQBuAGcAaQBuAGUAUAAyAFAAXwBNAGUAcwBzAGEAZwBlAFIAZQBjAGUAaQB2AGUAZAA="), ESBasic.Loggers.ErrorLevel.High);
              }
          }

          public void DisposeUdpClient()
          {
              this.udpClient.Dispose();
          }

          public void ResetChannels()
          {
              // Afterwards publicUdpPort stays 0 until RefreshPublicUdpPort or StartUdp gets a new
              // reply.
              this.udpClient.EnhancedUdpClient.CloseAllUdpSession();
              this.channelManager.Clear();
              publicUdpPort = 0;
          }

          public void RefreshPublicUdpPort()
          {
              this.SendPublicUdpPortRequest();
          }
		

          public Dictionary<string, P2PChannelState> GetP2PChannelState()
          {
              return this.channelManager.ToDictionary();
          }

          public P2PChannelState GetP2PChannelState(string userID)
          {
              return this.channelManager.Get(userID);
          }

        //主动打开一个P2P通道
          public void ReportUserAddress(UserAddressInfo address)
        {
            // Probes the peer even if a channel already exists, unlike ConnectIfMissing.
            this.ConnectTo(address);
        }

          public void P2PConnectAsyn(UserAddressInfo address)
          {
              CbGeneric<UserAddressInfo> cb = new CbGeneric<UserAddressInfo>(ReportUserAddress);
              // Runs ReportUserAddress on a thread-pool thread and returns at once, with no
              // completion callback.
              cb.BeginInvoke(address, null, null);
          }

          void ConnectTo(UserAddressInfo address)
          {
              // Returns without probing if StartUdp has not built the client yet, or if the peer's
              // P2P address is still unknown.
              if (udpClient==null)
              {
                  return;
              }

              if (address.P2PAddress == null)//还没有收到
              {
                  return;
              }

              // For example, if both sides report the same public IP, only the peer's private
              // endpoint is probed. Otherwise the private endpoint is always probed, and the
              // public endpoint is probed first when its port is above 0. A peer with public port
              // 0 therefore gets a single private probe.
              if (this.myPublicIP == address.P2PAddress.PublicIP)//如果与共网IP相同，则用内网地址打，确保是在一个内网中
              {
                  this.SendProbe(address.UserID, new IPEndPoint(IPAddress.Parse(address.P2PAddress.PrivateIP), address.P2PAddress.PrivateUdpPort));
              }
              else
              {
                  //公网地址
                  if (address.P2PAddress.PublicUdpPort > 0)
                  {
                      this.SendProbe(address.UserID, new IPEndPoint(IPAddress.Parse(address.P2PAddress.PublicIP), address.P2PAddress.PublicUdpPort));
                  }

                  //内网地址
                  this.SendProbe(address.UserID, new IPEndPoint(IPAddress.Parse(address.P2PAddress.PrivateIP), address.P2PAddress.PrivateUdpPort));
              }
          }

          void SendProbe(string destUserid, IPEndPoint recAddress)
        {
            FileMessageHelper helper = (FileMessageHelper)udpClient.ContractHelper;
            P2PUdpProbeContract contract = new P2PUdpProbeContract(recAddress);
            // The probe body carries the endpoint it is sent to, and destUserid goes into the
            // message as the destination.
            Protocol.Message probeMessage = helper.Serialize<P2PUdpProbeContract>(this.currentUserID, messageTypeRoom.P2PUdpProbe, contract, destUserid);
            // The probe goes through the master engine's outbound pipe first, so it gets the same
            // outbound processing as the master engine's messages.
            Protocol.Message pipedMessage = this.masterEngine.MessageDispatcher.MessagePipe.FilterOutbound(probeMessage);
            udpClient.SendMessageToClient(recAddress, pipedMessage, ActionTypeOnChannelIsBusy.Continue);
        }
        
        //UDP打通成功之后调用，添加到存储列表中，并触发事件
          public void AddChannel(string destUserid, AgileIPE destIPE, AgileIPE datagramIPE)
        {
            // datagramIPE is the endpoint given to the state, and SendMessage, IsChannelBusy and
            // CloseChannel later use the state's DestIPE.
            P2PChannelState state = new P2PChannelState(destUserid, ProtocolType.UDP, datagramIPE, System.DateTime.Now, true);
            state.Enabled = this.enableChannelWhenEstablished;

            // Checked before Add, so P2PChannelOpened fires only for a user with no entry yet. A
            // repeated AddChannel for the same user does not raise it again.
            bool containsIt = this.channelManager.Contains(destUserid);
            this.channelManager.Add(destUserid, state);
            if (!containsIt)
            {
                this.P2PChannelOpened(state);
            }
        }
		
        //探测指定好友的地址信息。
          public void ConnectIfMissing(UserAddressInfo info)
          {
              // Skips probing when a channel for the user is already recorded.
              if (!this.channelManager.Contains(info.UserID))
              {
                  this.ConnectTo(info);
              }
          }

          public void CloseChannel(string destUserID)
          {
              P2PChannelState state = this.channelManager.Get(destUserID);
              // An unknown user ID does nothing and raises no event.
              if (state == null)
              {
              }
              else
              {
                  // The UDP session is closed first, then the entry is removed, and then the event
                  // is raised with the removed state.
                  this.udpClient.EnhancedUdpClient.CloseUdpSession(state.DestIPE.IPEndPoint);
                  this.channelManager.Remove(destUserID);
                  this.P2PChannelClosed(state);
              }
          }

          public bool IsP2PChannelExist(string destUserid)
          {
              return this.channelManager.Contains(destUserid);
          }

          public bool? IsChannelBusy(string destUserID)
        {
            P2PChannelState state = this.GetP2PChannelState(destUserID);
            // null means there is no channel; otherwise the result is the enhanced client's busy
            // flag for the channel's endpoint.
            if (state == null)
                return null;

            return udpClient.EnhancedUdpClient.ChannelIsBusy(state.DestIPE.IPEndPoint);
        }

          public bool SendMessage(string destUserID, Protocol.Message msg, bool post, ActionTypeOnChannelIsBusy actionType)
        {
            P2PChannelState state = this.channelManager.Get(destUserID);

            // Returns false without sending when the user has no channel or the channel is
            // disabled.
            if ((state == null) || (!state.Enabled))
                return false;

            try
            {
                // post selects PostMessageToClient, otherwise SendMessageToClient. Their return
                // values are not checked: true here means no exception was thrown, and MessageSent
                // is recorded on the state.
                if (post)
                {
                    udpClient.PostMessageToClient(state.DestIPE.IPEndPoint, msg, actionType);
                }
                else
                {
                    udpClient.SendMessageToClient(state.DestIPE.IPEndPoint, msg, actionType);
                }
                state.MessageSent();
                return true;
            }
            catch (Exception ee)
            {
                // A send exception is logged at high level, and the method then returns false.
                this.logger.Log(ee, TextCodec.DecodeBase64Unicode("RQBTAFAAbAB1AHMALgBBAHAAcABsAGkAYwBhAHQAaQBvAG4ALgBQADIAUABTAGUAcwBzAGkAbwBuAC4AUABhAHMAcwBpAHYAZQAuAFUAZABwAC4AVQBkAHAAQwBoAGEAbgBuAGUAbABNAGEAbgBhAGcAZQByAC4AUwBlAG4AZABNAGUAcwBzAGEAZwBlAA=="), ESBasic.Loggers.ErrorLevel.High);
            }
            return false;
        }

          /// <summary>
          /// Default subscribers attached in the constructor.
          /// </summary>
          static void IgnoreChannelOpened(P2PChannelState state)
          { }

          static void IgnoreChannelClosed(P2PChannelState state)
          { }
    }
}
