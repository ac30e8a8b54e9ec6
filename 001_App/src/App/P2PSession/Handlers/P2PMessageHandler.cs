/*
 * Handles the server side of peer-to-peer session messages. It records a user's announced P2P
 * address and answers lookups of a friend's P2P address, the caller's public endpoint or the
 * caller's UDP port. It also relays invitation and UDP probe messages to the destination user. The
 * setters must supply the message-type room, codec, user managers and network before messages
 * arrive, since the branches use them without null checks. Answered requests return a message
 * whose envelope is cloned from the request, and the rest return null.
 */
using System;
using System.Net;
using ESFramework;
using ESFramework.Server;
using ESFramework.Server.UserManagement;
using ESPlus.Application.P2PSession;
using Envelopes;
using MessageDispatch;
using Serialization.Bodies;

namespace App.P2PSession.Handlers
{
    /// <summary>
    /// 转发Msgs，使得不能直连的用户进行P2P
    /// </summary>
    class P2PMessageHandler : IMessageHandler
    {
        IUserManager _userManager;
        IPlatformUserManager _platformUserManager;
        IP2PNetwork _exchangeSession = null;
        P2PSessionMessageTypeRoom _p2pMsgTypeRoom = null;
        FileMessageHelper _serializer = null;

        public void SetCodec(FileMessageHelper serializer)
        {
            _serializer = serializer;
        }

        public void SetMessageTypes(P2PSessionMessageTypeRoom room)
        {
            _p2pMsgTypeRoom = room;
        }

        public void SetDispatcher(IP2PNetwork network)
        {
            _exchangeSession = network;
        }

        public void SetUserManager(IUserManager userManager)
        {
            _userManager = userManager;
        }

        public void SetPlatformUserManager(IPlatformUserManager platformUserManager)
        {
            _platformUserManager = platformUserManager;
        }

        #region IMessageHandler 成员

        /// <summary>
        /// This returns true for every type in the room. ProcessMessage still returns null for a
        /// room type it has no branch for.
        /// </summary>
        public bool CanProcess(int messageType)
        {
            return _p2pMsgTypeRoom.Contains(messageType);
        }

        public Protocol.Message ProcessMessage(Protocol.Message msg)
        {
            if (msg.Header.MessageType == _p2pMsgTypeRoom.P2PLogon)
            {
                P2PLogonContract content = _serializer.DeserializeBody<P2PLogonContract>(msg);
                // The P2P address sent in the logon is stored under the sender's ID, and no reply
                // is sent.
                _userManager.SetP2PAddress(msg.Header.UserID, content.P2PAddress);
                return null;
            }
            //如果是RequestUserData，从这里发出ResponseUserData
            else if (msg.Header.MessageType == _p2pMsgTypeRoom.ReqUserData)
            {
                ReqUserDataContract req = _serializer.DeserializeBody<ReqUserDataContract>(msg);
                
                UserData ud = _platformUserManager.GetUserData(req.FriendID);
                ResponseContext header = _serializer.CloneEnvelope(msg.Header);

                // When the friend has no user data, a response is still built, with a null body.
                // The requester gets an answer in both cases.
                return _serializer.Serialize<ResUserDataContract>(header, ud==null?null:new ResUserDataContract(req.FriendID,ud.P2PAddress));
            }
            //处理InviteTcpP2P请求
            else if (msg.Header.MessageType == _p2pMsgTypeRoom.InviteTcpP2P)
            {
                // The invitation is forwarded unchanged to DestUserID, and the sender gets no
                // direct reply from the server.
                _exchangeSession.PostMessage(msg, msg.Header.DestUserID, ActionTypeOnChannelIsBusy.Continue);               

                return null;
            }
            else if (msg.Header.MessageType == _p2pMsgTypeRoom.GetMyPublicIPE)
            {
                ResponseContext header = _serializer.CloneEnvelope(msg.Header);
                // The endpoint comes from the user manager's record for the sender, not from this
                // message's source address.
                IPEndPoint addr = _userManager.GetUserAddress(msg.Header.UserID);
                return _serializer.Serialize<PublicIPEResponseContract>(header, new PublicIPEResponseContract(addr.Address.ToString(), addr.Port));
            }
            else if (msg.Header.MessageType == _p2pMsgTypeRoom.ReceiveUdpP2PProbe)
            {
                _exchangeSession.PostMessage(msg, msg.Header.DestUserID, ActionTypeOnChannelIsBusy.Continue);
                return null;
            }
            else if (msg.Header.MessageType == _p2pMsgTypeRoom.GetMyPublicUdpPort)
            {
                ResponseContext header = _serializer.CloneEnvelope(msg.Header);
                // The port is taken from the source address of this very message, so it is the
                // port this request arrived from.
                return _serializer.Serialize<ResPublicUdpPortContract>(header, new ResPublicUdpPortContract(msg.SourceAddress.Port));
            }
            // Types with no matching branch produce no reply.
            return null;
        }

        #endregion
    }
}
