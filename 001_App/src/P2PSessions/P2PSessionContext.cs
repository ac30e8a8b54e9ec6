/*
 * Sends one local user's P2P session requests to the server through a channel. These cover logon
 * with its P2P address, lookups of another user's address data, TCP and UDP invites, UDP probe
 * notices and a query for this client's public endpoint. The channel, helper and type table come
 * from the constructor or setters. SetSessionKey stores the user ID sent as sender on every
 * request and marks the context as set up. Address lookups and the endpoint query block until a
 * reply of the same type arrives; the other requests are sent or posted without waiting.
 */
using ESPlus.Application.P2PSession;
using ESFramework;
using ESFramework.Server.UserManagement;
using App.Contracts;
using Protocol;
using Serialization.Bodies;

namespace P2PSessions
{
    internal class P2PSessionContext : IP2PSessionContext
    {
        private bool isCreated = false;
        /// <summary>
        /// Stays empty until SetSessionKey runs, so requests sent before then carry an empty sender
        /// ID.
        /// </summary>
        private string currentUserID = "";
        private IChannel messageTransceiver = null;
        private FileMessageHelper messageTypeHelper = null;
        private P2PSessionMessageTypeRoom messageTypes = null;

        public P2PSessionContext()
        {
        }

        public P2PSessionContext(IChannel transceiver, FileMessageHelper helper, P2PSessionMessageTypeRoom room)
        {
            this.messageTransceiver = transceiver;
            this.messageTypeHelper = helper;
            this.messageTypes = room;
        }
        #region Create

        public bool IsUserDataSet()
        {
            // Becomes true only through SetSessionKey; the channel, helper and type setters do not
            // change it.
            return isCreated;
        }

        public void SetSessionKey(string currentUserID)
        {
            this.currentUserID = currentUserID;
            this.isCreated = true;
        }
        #endregion

        #region IP2PSessionContext Members

        public void SetTransceiver(IChannel transceiver)
        {
            this.messageTransceiver = transceiver;
        }

        public void SetHelper(FileMessageHelper helper)
        {
            this.messageTypeHelper = helper;

        }

        public void SetMessageTypes(P2PSessionMessageTypeRoom messageTypes)
        {
            this.messageTypes = messageTypes;
        }

        public void SendLogon(P2PAddress p2pAddress)
        {
            P2PLogonContract content = new P2PLogonContract(p2pAddress);
            // Logon goes out through Send with false as its second argument, and nothing here
            // waits for an answer.
            messageTransceiver.Send(messageTypeHelper.Serialize<P2PLogonContract>(this.currentUserID, this.messageTypes.P2PLogon, content, TextCodec.DecodeBase64Unicode("XwAwAA==")), false, ActionTypeOnChannelIsBusy.Continue);
        }

        public UserAddressInfo GetUserData(string userID)
        {
            Message request = this.messageTypeHelper.Serialize<ReqUserDataContract>(this.currentUserID, this.messageTypes.ReqUserData, new ReqUserDataContract(userID));
            // Blocks until a reply of type ReqUserData arrives, then reads its body as
            // ResUserDataContract.
            Message response = this.messageTransceiver.QueryBlocking(request, this.messageTypes.ReqUserData);

            return this.messageTypeHelper.DeserializeBody<ResUserDataContract>(response);
        }

        public void SendTcpInvite(string destUserID)
        {
            // The invite has no body and names destUserID. PostReq is given null as its second
            // argument, so no answer is handled here.
            Message request = this.messageTypeHelper.Serialize<IRequestMarker>(this.currentUserID, this.messageTypes.InviteTcpP2P, null, destUserID);
            this.messageTransceiver.PostReq(request, null);
        }

        public void SendUdpInvite(string destUserID)
        {
            Message request = this.messageTypeHelper.Serialize<IRequestMarker>(this.currentUserID, this.messageTypes.InviteUdpP2P, null, destUserID);
            this.messageTransceiver.PostReq(request, null);
        }

        public System.Net.IPEndPoint GetPublicEndPoint()
        {
            // The request carries no body; the reply body holds the IP as text and the public TCP
            // port.
            Message response = this.messageTransceiver.QueryBlocking(this.messageTypeHelper.Serialize(this.currentUserID, this.messageTypes.GetMyPublicIPE), this.messageTypes.GetMyPublicIPE);
            PublicIPEResponseContract rsp_content = this.messageTypeHelper.DeserializeBody<PublicIPEResponseContract>(response);
            // IPAddress.Parse throws if the returned IP text is not a valid address.
            return new System.Net.IPEndPoint(System.Net.IPAddress.Parse(rsp_content.IP), rsp_content.PublicTcpPort);
        }

        public void SendProbeNotify(string destUserID, AgileIPE stackIPE, AgileIPE availableIPE)
        {
            ReceiveP2PProbeNotifyContract content = new ReceiveP2PProbeNotifyContract(stackIPE, availableIPE);
            // Both endpoints travel in the body of a ReceiveUdpP2PProbe message addressed to
            // destUserID.
            Message request = this.messageTypeHelper.Serialize<ReceiveP2PProbeNotifyContract>(this.currentUserID, this.messageTypes.ReceiveUdpP2PProbe, content, destUserID);
            this.messageTransceiver.PostReq(request, null);
        }
        #endregion
    }
}
