/*
 * Client-side P2P requests made through the server. They cover logging on a P2P address, asking
 * for another user's address or the client's own public endpoint, inviting a user over TCP or UDP,
 * and reporting a received probe.
 */
using System.Net;
using ESFramework;
using Serialization.Bodies;

namespace ESPlus.Application.P2PSession
{
    /// <summary>
    /// 客户端经服务器进行的P2P会话请求.
    /// </summary>
    internal interface IP2PSessionContext
    {
        void SetTransceiver(IChannel transceiver);

        void SetHelper(FileMessageHelper helper);

        void SetMessageTypes(P2PSessionMessageTypeRoom messageTypes);

        void SendLogon(P2PAddress p2pAddress);

        UserAddressInfo GetUserData(string userID);

        void SendTcpInvite(string destUserID);

        void SendUdpInvite(string destUserID);

        IPEndPoint GetPublicEndPoint();

        void SendProbeNotify(string destUserID, AgileIPE stackIPE, AgileIPE availableIPE);
    }
}
