/*
 * Handles the server's built-in system messages. ProcessMessage matches the incoming type against
 * the IDs in the BasicMessageTypeRoom and routes it to the ping, heartbeat, address lookup, logon,
 * kick-out and online-query handlers. Most replies clone the request header with CloneEnvelope,
 * which swaps sender and receiver and keeps the request's message ID, then serialize a reply
 * contract; handlers that send nothing back return null. Notifications to other users are posted
 * through MessageSender to the address that UserManager holds. Collaborators are injected through
 * setters and must be set before ProcessMessage or SubscribePushedOut runs.
 */
using System;
using System.Collections.Generic;
using System.Net;

using ESFramework.Server.UserManagement;

using ESBasic;
using ESBasic.Loggers;
using ESPlus.Application.Basic;
using ESPlus.Application.Basic.Server;

using ESFramework.Server;
using App.Contracts;
using MessageDispatch;
using Envelopes;
using Protocol;
using Serialization.Bodies;

namespace Basic.Server
{
    /// <summary>
    /// 实现ESF最基本的系统操作.
    /// </summary>
    internal class BasicController : IMessageHandler, IBasicController
    {       
        #region IBasicController 成员 -- 实现框架的基本功能.

        private IPlatformUserManager platformUserManager;
        private BasicMessageTypeRoom messageTypeRoom = null;
        private IUserManager userManager = null;
        private FileMessageHelper messageFactory = null;
        private IP2PNetwork messageSender = null;
        /// <summary>
        /// When false, heartbeats are still received but are not echoed back.
        /// </summary>
        private bool heartBeatEnabled = true;
        /// <summary>
        /// Defaults to EmptyBasicHandler, and the setter swaps null for a new one, so ProcessLogon
        /// can call VerifyUser without a null check.
        /// </summary>
        private IBasicHandler basicHandler = new EmptyBasicHandler();
        /// <summary>
        /// AllowRelogon, AllowUserQuery and LogonNotifyEnabled are read only by ProcessLogon, which
        /// copies them into each ResLogonContract. Refusing a second logon depends on
        /// userManager.RelogonMode instead.
        /// </summary>
        private bool allowRelogon = false;
        private bool allowUserQuery = true;
        private bool logonNotifyEnabled = true;

        /// <summary>
        /// Raised only for a logon that passes the client-type check and VerifyUser and is not
        /// refused as already online. The arguments are the user ID and the request's source
        /// address.
        /// </summary>
        public event CbGeneric<string, IPEndPoint> UserLoggedOn;

        public BasicMessageTypeRoom MessageTypeRoom
        {
            get { return this.messageTypeRoom; }
            set { this.messageTypeRoom = value; }
        }

        /// <summary>
        /// Write-only. SubscribePushedOut dereferences it, so set it first.
        /// </summary>
        public IUserManager UserManager
        {
            set { this.userManager = value; }
        }

        public FileMessageHelper MessageFactory
        {
            set { this.messageFactory = value; }
        }

        public IP2PNetwork MessageSender
        {
            get { return this.messageSender; }
            set { this.messageSender = value; }
        }

        public bool HeartBeatEnabled
        {
            get { return this.heartBeatEnabled; }
            set { this.heartBeatEnabled = value; }
        }

        public IBasicHandler BasicHandler
        {
            set { this.basicHandler = value ?? new EmptyBasicHandler(); }
        }

        public IPlatformUserManager PlatformUserManager
        {
            set { this.platformUserManager = value; }
        }

        public bool AllowRelogon
        {
            set { this.allowRelogon = value; }
        }

        public bool AllowUserQuery
        {
            get { return this.allowUserQuery; }
            set { this.allowUserQuery = value; }
        }

        public bool LogonNotifyEnabled
        {
            get { return this.logonNotifyEnabled; }
            set { this.logonNotifyEnabled = value; }
        }

        public void SubscribePushedOut()
        {
            // Each call adds another handler, so calling this twice sends every pushed-out user
            // two notifications.
            this.userManager.SomeOneBeingPushedOut += new CbGeneric<UserData>(this.OnSomeOneBeingPushedOut);
        }

        private void OnSomeOneBeingPushedOut(UserData userData)
        {
            // The sender is the fixed decoded ID and the body is null. The message is posted
            // straight to the address stored in userData rather than routed by user ID.
            Message notifyMessage = this.messageFactory.Serialize<IRequestMarker>(TextCodec.DecodeBase64Unicode("XwAwAA=="), this.messageTypeRoom.BeingPushedOutNotify, null, userData.UserID);
            this.messageSender.PostMessage(notifyMessage, userData.Address, ESFramework.ActionTypeOnChannelIsBusy.Continue);
        }

        public bool CanProcess(int messageType)
        {
            // A dispatcher can use this to send only types listed in the room to this handler.
            return this.messageTypeRoom.Contains(messageType);
        }

        public Message ProcessMessage(Message reqMessage)
        {
            int messageType = reqMessage.Header.MessageType;
            // If the ping's destination is the server itself, it is answered with a PingAck
            // addressed back to the pinger. Otherwise the original message is relayed unchanged to
            // its destination and nothing is returned.
            if (messageType == this.messageTypeRoom.PingByServer)
            {
                if (ESFramework.NetServer.IsServerUser(reqMessage.Header.DestUserID))
                {
                    ResponseContext ackHeader = this.messageFactory.CloneEnvelope(reqMessage.Header);
                    ackHeader.MessageType = this.messageTypeRoom.PingAck;
                    return this.messageFactory.Serialize<IRequestMarker>(ackHeader, null);
                }
                this.messageSender.PostMessage(reqMessage, ESFramework.ActionTypeOnChannelIsBusy.Continue);
                return null;
            }
            // A PingAck addressed to another user is relayed, and one addressed to the server
            // stops here; either way the sender gets no reply.
            if (messageType == this.messageTypeRoom.PingAck)
            {
                if (!ESFramework.NetServer.IsServerUser(reqMessage.Header.DestUserID))
                {
                    this.messageSender.PostMessage(reqMessage, ESFramework.ActionTypeOnChannelIsBusy.Continue);
                }
                return null;
            }
            if (messageType == this.messageTypeRoom.HeartBeat)
            {
                return this.ProcessHeartBeat(reqMessage);
            }
            if (messageType == this.messageTypeRoom.GetMyIPE)
            {
                return this.ProcessGetMyIPE(reqMessage);
            }
            if (messageType == this.messageTypeRoom.GetUserIPE)
            {
                return this.ProcessGetUserIPE(reqMessage);
            }
            if (messageType == this.messageTypeRoom.Logon)
            {
                return this.ProcessLogon(reqMessage);
            }
            if (messageType == this.messageTypeRoom.KickOut)
            {
                return this.ProcessKickOut(reqMessage);
            }
            if (messageType == this.messageTypeRoom.GetAllOnlineUsers)
            {
                return this.ProcessGetAllOnlineUsers(reqMessage);
            }
            if (messageType == this.messageTypeRoom.QueryOnline)
            {
                return this.ProcessCheckOnline(reqMessage);
            }
            // Types with no branch above produce no reply.
            return null;
        }

        /// <summary>
        /// 踢出特定用户.
        /// </summary>
        public void KickOut(string userID)
        {
            IPEndPoint userAddress = this.userManager.GetUserAddress(userID);
            // A null address means no notification is sent and nothing is reported to the caller.
            if (userAddress != null)
            {
                Message bornMessage = this.messageFactory.Serialize<IRequestMarker>(TextCodec.DecodeBase64Unicode("XwAwAA=="), this.messageTypeRoom.BeingKickedOutNotify, null, userID);
                this.messageSender.PostMessage(bornMessage, userAddress, ESFramework.ActionTypeOnChannelIsBusy.Continue);
            }
        }
        
        #region 心跳

        #region 心跳请求
        
        /// <summary>
        /// 收到客户端心跳,启用心跳时原样返回.
        /// </summary>
        /// <param name="reqMessage"></param>
        private Message ProcessHeartBeat(Message reqMessage)
        {
            if (this.heartBeatEnabled)
            {
                // The heartbeat message itself is the reply, with no header swap, so the client
                // gets back exactly what it sent.
                return reqMessage;
            }
            return null;
        }

         #endregion
           
        #endregion

        #region 返回客户端自己的IPE

        /// <summary>
        /// 获取Client端的IPE.
        /// </summary>
        /// <returns></returns>
        private Message ProcessGetMyIPE(Message reqMessage)
        {
            ResponseContext ackHeader = this.messageFactory.CloneEnvelope(reqMessage.Header);

            // Reports the address the server holds for the requesting user, looked up by the
            // request's UserID.
            System.Net.IPEndPoint ipe = this.userManager.GetUserAddress(reqMessage.Header.UserID);
            UserIpeResContract res = new UserIpeResContract(ipe.Address.ToString(), ipe.Port);

            return this.messageFactory.Serialize<UserIpeResContract>(ackHeader, res);
        }
        #endregion

        #region 获取另一个用户的IPE
        /// <summary>
        /// 获取另一个用户的IPE,以满足P2P传输的需求.
        /// </summary>
        /// <param name="reqMessage"></param>
        /// <returns></returns>
        private Message ProcessGetUserIPE(Message reqMessage)
        {
            QueryIPEContract reqBody = this.messageFactory.DeserializeBody<QueryIPEContract>(reqMessage);

            ResponseContext ackHeader = this.messageFactory.CloneEnvelope(reqMessage.Header);

            // The other user is looked up through platformUserManager, not through userManager as
            // in ProcessGetMyIPE.
            ESFramework.Server.UserManagement.UserData otherUserIPE = this.platformUserManager.GetUserData(reqBody.UserID);
            UserIpeResContract res = null;
            if (otherUserIPE != null)
            {
                res = new UserIpeResContract(otherUserIPE.Address.Address.ToString(), otherUserIPE.Address.Port);
            }
            else // otherUserIPE=null,
            {
                // An unknown user still gets a reply, carrying a null address and port 0.
                res = new UserIpeResContract(null, 0);
            }

            return this.messageFactory.Serialize<UserIpeResContract>(ackHeader, res);
        }
        #endregion

        #region 登录
        /// <summary>
        /// 处理登录请求.
        /// </summary>       
        /// <returns></returns>
        private Message ProcessLogon(Message reqMessage)
        {
            ResponseContext ackHeader = this.messageFactory.CloneEnvelope(reqMessage.Header);

            ReqLogonContract reqBody = this.messageFactory.DeserializeBody<ReqLogonContract>(reqMessage);
            string userDataBeOwn=null;
            LogonResult logonRes = LogonResult.Succeed;

            // A client whose AuthorizedUser differs from ClientContext's type is answered
            // VersionMismatched, and VerifyUser is never called.
            if ( reqBody.AuthorizedUser != ClientContext.Instance.AuthorizedUserType)  //未经授权的客户端
            {
                logonRes = LogonResult.VersionMismatched;
            }
            else
            {
                // VerifyUser may fill userDataBeOwn, which goes back to the client inside the
                // response.
                logonRes = (this.basicHandler.VerifyUser(reqBody.SystemToken, reqMessage.Header.UserID, reqBody.Password, out userDataBeOwn) ? LogonResult.Succeed : LogonResult.Failed);
                // Under RelogonMode.Refused, a verified user who is already online gets
                // HadLoggedOn and the user data is dropped. In other modes the second logon
                // succeeds.
                if ((logonRes == LogonResult.Succeed) && this.userManager.RelogonMode==RelogonMode.Refused && this.platformUserManager.IsUserOnLine(reqMessage.Header.UserID))
                {
                    userDataBeOwn = null;
                    logonRes = LogonResult.HadLoggedOn;
                }
                if (logonRes == LogonResult.Succeed && this.UserLoggedOn != null)
                {
                    this.UserLoggedOn(reqMessage.Header.UserID, reqMessage.SourceAddress);
                }
            }            
            // A response is sent for every outcome, carrying the result, any user data and the
            // three flags.
            return this.messageFactory.Serialize<ResLogonContract>(ackHeader, new ResLogonContract(logonRes, userDataBeOwn, this.logonNotifyEnabled, this.allowRelogon, this.allowUserQuery));
        }
        #endregion

        #region 踢出用户.

        /// <summary>
        /// 踢出特定用户.
        /// </summary>
        /// <param name="reqMessage"></param>
        private Message ProcessKickOut(Message reqMessage)
        {
            KickOutContract reqBody = this.messageFactory.DeserializeBody<KickOutContract>(reqMessage);
            // Looks up the target named in the body, not the requester. The requester gets no
            // reply either way.
            IPEndPoint userBeKickedOut = this.userManager.GetUserAddress(reqBody.UserBeKickedOut);

            if (null != userBeKickedOut)
            {
                Message bornMessage = this.messageFactory.Serialize<IRequestMarker>(TextCodec.DecodeBase64Unicode("XwAwAA=="), this.messageTypeRoom.BeingKickedOutNotify, null, reqBody.UserBeKickedOut);
                this.messageSender.PostMessage(bornMessage, userBeKickedOut, ESFramework.ActionTypeOnChannelIsBusy.Continue);
            }
            return null;
        }


        #endregion

        #region 获取所有在线用户

        /// <summary>
        /// 在服务器上获取所有在线的用户.
        /// </summary>
        /// <returns></returns>
        private Message ProcessGetAllOnlineUsers(Message reqMessage)
        {
            // Takes the list from userManager, while QueryOnline asks platformUserManager.
            List<string> allUserIDs = this.userManager.GetOnlineUserList();

            ResUsersContract res = new ResUsersContract(allUserIDs);

            ResponseContext ackHeader = this.messageFactory.CloneEnvelope(reqMessage.Header);
            return this.messageFactory.Serialize<ResUsersContract>(ackHeader, res);            
        }
        #endregion

        #region 查询另一个用户是否在线
        
        /// <summary>
        /// 检查用户的是否在线
        /// </summary>
        /// <param name="reqMessage"></param>
        /// <returns></returns>
        private Message ProcessCheckOnline(Message reqMessage)
        {
            ResponseContext ackHeader = this.messageFactory.CloneEnvelope(reqMessage.Header);

            QueryOnlineContract reqBody = this.messageFactory.DeserializeBody<QueryOnlineContract>(reqMessage);
            // The reply body is only the boolean; the queried ID is not echoed back.
            bool isOnline = this.platformUserManager.IsUserOnLine(reqBody.UserID);
            ResOnlineContract res = new ResOnlineContract(isOnline);

            return this.messageFactory.Serialize<ResOnlineContract>(ackHeader, res);         
        }

        #endregion


        #endregion     
        
    }    
}
