/*
 * Wraps the basic client requests to the server. Each request method serializes a message through
 * the FileMessageHelper, stamping it with the current user ID and a message type taken from
 * BasicMessageTypeRoom. It then sends the message over the IChannel and, for queries, blocks for
 * the reply and deserializes its body. The transport, channel and message types are supplied by
 * setters and must all be set before any request runs, or the first dereference throws
 * NullReferenceException. Server-initiated push-out and kick-out are forwarded through internal
 * Raise methods that fire Closing before the matching public event.
 */
using System;
using System.Collections.Generic;
using System.Net;
using App.Contracts;
using ESBasic;
using ESFramework;
using ESPlus.Application.Basic;
using ESPlus.Application.Basic.Passive;
using Protocol;
using Serialization.Bodies;

namespace Room
{
    class RoomClient : IBasicOutter
    {
		/// <summary>
		/// Backing delegates for the three events; the explicit add/remove accessors store handlers
		/// here so the Raise methods can invoke them directly.
		/// </summary>
		private CbGeneric m_ClosingCallback ;
		private CbGeneric m_BeingPushedOutCallback;
		private CbGeneric m_BeingKickedOutCallback;
		private IEventListener m_Listener;

		/// <summary>
		/// Stays false until SetSession is called; no request method checks it, so requests before
		/// SetSession go out with an empty user ID.
		/// </summary>
		private Boolean m_IsUserIDSet = false;
		private String m_CurrentUserID = "";
		private BasicMessageTypeRoom m_MessageTypes = null;
		private FileMessageHelper m_Transport = null;
		private IChannel m_Channel = null;

        //  Constructor ************************************
        public   RoomClient()
        {
        }

        internal event ESBasic.CbGeneric Closing
        {
            add { this.m_ClosingCallback += value; }
            remove { this.m_ClosingCallback -= value; }
        }

        public event CbGeneric BeingPushedOut
        {
            add { this.m_BeingPushedOutCallback += value; }
            remove { this.m_BeingPushedOutCallback -= value; }
        }

        public event CbGeneric BeingKickedOut
        {
            add { this.m_BeingKickedOutCallback += value; }
            remove { this.m_BeingKickedOutCallback -= value; }
        }

        #region 内部属性 **********************

        public void SetListener(IEventListener listener)
        {
            m_Listener = listener;
        }

        public Boolean HasSession()
        {
            return m_IsUserIDSet;
        }

        /// <summary>
        /// Only place that sets the flag; a later call overwrites the user ID and leaves the flag
        /// true.
        /// </summary>
        public void SetSession(String userID)
        {
            m_CurrentUserID = userID;
            m_IsUserIDSet = true;
        }

        public BasicMessageTypeRoom GetMessageTypes()
        {
            return m_MessageTypes;
        }

        public void SetMessageTypes(BasicMessageTypeRoom messageTypes)
        {
            m_MessageTypes = messageTypes;
        }

		public void SetTransport(FileMessageHelper transport)
		{
            this.m_Transport = transport;
		}

		public void SetChannel(IChannel channel)
		{
			this.m_Channel = channel ;
		}
        #endregion

        #region 对外暴露服务 **************************************

        /// <summary>
        /// Measures the round-trip time of a blocking query with no target user, in whole
        /// milliseconds. The wall-clock span covers serialization, sending and waiting for the
        /// PingAck reply, and the cast truncates, so 12.7 ms returns 12.
        /// </summary>
        public Int32 Ping()
        {
            DateTime t = DateTime.Now;

            Message reqPack = m_Transport.Serialize<IRequestMarker>(this.m_CurrentUserID, m_MessageTypes.PingByServer, null);
            Message resPack = this.m_Channel.QueryBlocking(reqPack, m_MessageTypes.PingAck);

            TimeSpan ts = DateTime.Now - t;
            return (Int32)ts.TotalMilliseconds;
        }

        /// <summary>
        /// Same timing as Ping, but the request carries the target user as an extra serialization
        /// argument.
        /// </summary>
        public Int32 PingByServer(String user)
        {
            DateTime t = DateTime.Now;

            Message reqPack = m_Transport.Serialize<IRequestMarker>(this.m_CurrentUserID, m_MessageTypes.PingByServer, null, user);
            Message resPack = this.m_Channel.QueryBlocking(reqPack, m_MessageTypes.PingAck);

            TimeSpan ts = DateTime.Now - t;
            return (Int32)ts.TotalMilliseconds;
        }

        public Int32 PingByP2PChannel(String user)
        {
            // Fails fast with an InvalidOperationException naming the user when no P2P channel to
            // them exists, so a missing channel is reported instead of being discarded by the send
            // below.
            if (!this.m_Channel.IsP2PChannelExist(user))
            {
                throw new InvalidOperationException(string.Format(TextCodec.DecodeBase64Unicode("UAAyAFAAQwBoAGEAbgBuAGUAbAAgAHQAbwAgAHsAMAB9ACAAaQBzACAAbgBvAHQAIABlAHgAaQBzAHQAIAAhAA=="), user));
            }

            DateTime t = DateTime.Now;

            Message reqPack = m_Transport.Serialize<IRequestMarker>(this.m_CurrentUserID, m_MessageTypes.PingByP2PChannel, null, user);
            // The send does not wait. The reply is collected next from the ResponseManager by
            // PingAck type and this request's MessageID, so the send must come first and the ID
            // pairs the reply with this request.
            this.m_Channel.SendByP2PChannel(reqPack, ESFramework.Passive.ActionTypeOnNoP2PChannel.Discard, false, user, ESFramework.ActionTypeOnChannelIsBusy.Continue);
            Message resPack = this.m_Channel.ResponseManager.PickupResponse(m_MessageTypes.PingAck, reqPack.Header.MessageID);

            TimeSpan ts = DateTime.Now - t;
            return (Int32)ts.TotalMilliseconds;
        }

        /// <summary>
        /// 获取本机映射到公网的IpEndPoint。
        /// </summary>
        public IPEndPoint GetMyIPE()
        {
            Message reqPack = m_Transport.Serialize(this.m_CurrentUserID, m_MessageTypes.GetMyIPE);
            // The reply is expected under the same GetMyIPE message type as the request;
            // IPAddress.Parse throws if the returned IP text is null or malformed.
            Message resPack = this.m_Channel.QueryBlocking(reqPack, m_MessageTypes.GetMyIPE);
            UserIpeResContract temp = m_Transport.DeserializeBody<UserIpeResContract>(resPack);
            return new IPEndPoint(IPAddress.Parse(temp.IP), temp.Port);
        }

        public IPEndPoint GetUserIPE(String userName)
        {
            Message reqPack = m_Transport.Serialize<QueryIPEContract>(this.m_CurrentUserID, m_MessageTypes.GetUserIPE, new QueryIPEContract(userName));
            Message resPack = this.m_Channel.QueryBlocking(reqPack, m_MessageTypes.GetUserIPE);

            UserIpeResContract temp = m_Transport.DeserializeBody<UserIpeResContract>(resPack);
            // A null IP in the reply is mapped to a null endpoint instead of letting
            // IPAddress.Parse throw; the port is not checked.
            if (null == temp.IP)
            {
                return null;
            }
            return new IPEndPoint(IPAddress.Parse(temp.IP), temp.Port);
        }

        public List<String> GetAllOnlineUsers()
        {
            Message reqPack = m_Transport.Serialize(this.m_CurrentUserID, m_MessageTypes.GetAllOnlineUsers);
            Message resPack = this.m_Channel.QueryBlocking(reqPack, m_MessageTypes.GetAllOnlineUsers);

            ResUsersContract temp = m_Transport.DeserializeBody<ResUsersContract>(resPack);
            // The list from the reply body is returned as deserialized, with no filtering.
            return temp.UserList;
        }

        public bool IsUserOnline(string userName)
        {
            QueryOnlineContract contract = new QueryOnlineContract(userName);
            Message reqPack = m_Transport.Serialize<QueryOnlineContract>(this.m_CurrentUserID, m_MessageTypes.QueryOnline, contract);
            // Blocks until the QueryOnline reply arrives; the boolean comes straight from its
            // Online field.
            Message resPack = this.m_Channel.QueryBlocking(reqPack, m_MessageTypes.QueryOnline);

            ResOnlineContract resContract = m_Transport.DeserializeBody<ResOnlineContract>(resPack);
            return resContract.Online;
        }

        public LogonFullResponse Logon(String userName, String passWord)
        {
            // The client-wide AuthorizedUserType from ClientContext travels with the credentials in
            // every logon request.
            ReqLogonContract contract = new ReqLogonContract(passWord, userName, ClientContext.Instance.AuthorizedUserType);
            Message reqPack = m_Transport.Serialize<ReqLogonContract>(this.m_CurrentUserID, m_MessageTypes.Logon, contract);
            Message resPack = this.m_Channel.QueryBlocking(reqPack, m_MessageTypes.Logon);

            // The deserialized ResLogonContract is returned as the LogonFullResponse result with
            // no check of its contents.
            return m_Transport.DeserializeBody<ResLogonContract>(resPack);
        }

        public void SendHeartBeatMessage()
        {
            Message request = m_Transport.Serialize<IRequestMarker>(this.m_CurrentUserID, m_MessageTypes.HeartBeat, null, TextCodec.DecodeBase64Unicode("XwAwAA=="), 0);
            // Heartbeats are sent without waiting for any reply, unlike the query methods above.
            this.m_Channel.Send(request, false, ESFramework.ActionTypeOnChannelIsBusy.Continue);
        }

        public void KickOut(String userID)
        {
            Message request = m_Transport.Serialize<KickOutContract>(this.m_CurrentUserID, m_MessageTypes.KickOut, new KickOutContract(userID), TextCodec.DecodeBase64Unicode("XwAwAA=="));
            // Like the heartbeat, the kick-out request is sent without awaiting a reply, so the
            // method gives no confirmation that the target was removed.
            this.m_Channel.Send(request, false, ESFramework.ActionTypeOnChannelIsBusy.Continue);
        }
        #endregion

        #region 被回调，传送给外界**************************
        internal void RaisePushedOut()
        {
            // Closing handlers run before BeingPushedOut handlers; each null check lets the method
            // run with no subscribers.
            if (null != this.m_ClosingCallback)
            {
                this.m_ClosingCallback();
            }

            if (null != this.m_BeingPushedOutCallback)
            {
                this.m_BeingPushedOutCallback();
            }
        }

        internal void RaiseKickedOut()
        {
            // Same order as RaisePushedOut: Closing first, then BeingKickedOut.
            if (null != this.m_ClosingCallback)
            {
                this.m_ClosingCallback();
            }

            if (null != this.m_BeingKickedOutCallback)
            {
                this.m_BeingKickedOutCallback();
            }
        }
        #endregion
    }
}
