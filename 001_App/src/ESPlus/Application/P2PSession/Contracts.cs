/*
 * Bodies for the P2P session messages exchanged with the server and between peers. They include a
 * client's logon with its P2P address, and a request for another user's address with its answer.
 * They also include a notice of a received UDP probe with its stack and available endpoints, the
 * server's report of a client's public IP and TCP port or its UDP port, and the direct UDP probe
 * naming where it was sent.
 */
using ESFramework;

namespace ESPlus.Application.P2PSession
{
    internal class P2PLogonContract
    {
        /// <summary>
        /// Every contract here has a parameterless constructor and public setters so a serializer
        /// can build it from a message body.
        /// </summary>
        public P2PLogonContract()
        {
        }

        public P2PLogonContract(P2PAddress p2pAddress)
        {
            this.P2PAddress = p2pAddress;
        }

        public P2PAddress P2PAddress { get; set; }
    }

    internal class ReqUserDataContract
    {
        public ReqUserDataContract()
        {
        }

        public ReqUserDataContract(string friendID)
        {
            this.FriendID = friendID;
        }

        /// <summary>
        /// ID of the user whose address is asked for.
        /// </summary>
        public string FriendID { get; set; }
    }

    /// <summary>
    /// 用户及其P2P地址.
    /// </summary>
    internal class UserAddressInfo
    {
        public string UserID { get; set; }

        public P2PAddress P2PAddress { get; set; }
    }

    /// <summary>
    /// Inherits UserID and P2PAddress, so the answer to a ReqUserDataContract is also a
    /// UserAddressInfo. The requested friend ID is stored in UserID.
    /// </summary>
    internal class ResUserDataContract : UserAddressInfo
    {
        public ResUserDataContract()
        {
        }

        public ResUserDataContract(string friendID, P2PAddress p2pAddress)
        {
            this.UserID = friendID;
            this.P2PAddress = p2pAddress;
        }
    }

    internal class ReceiveP2PProbeNotifyContract
    {
        public ReceiveP2PProbeNotifyContract()
        {
        }

        /// <summary>
        /// Carries two endpoints of the probe's sender, held as AgileIPE like the other addresses
        /// in these bodies.
        /// </summary>
        public ReceiveP2PProbeNotifyContract(AgileIPE stackIPE, AgileIPE availableIPE)
        {
            this.StackIPE = stackIPE;
            this.AvailableIPE = availableIPE;
        }

        public AgileIPE StackIPE { get; set; }

        public AgileIPE AvailableIPE { get; set; }
    }

    internal class PublicIPEResponseContract
    {
        public PublicIPEResponseContract()
        {
        }

        public PublicIPEResponseContract(string ip, int publicTcpPort)
        {
            this.IP = ip;
            this.PublicTcpPort = publicTcpPort;
        }

        public string IP { get; set; }

        public int PublicTcpPort { get; set; }
    }

    internal class ResPublicUdpPortContract
    {
        public ResPublicUdpPortContract()
        {
        }

        public ResPublicUdpPortContract(int publicUdpPort)
        {
            this.PublicUdpPort = publicUdpPort;
        }

        public int PublicUdpPort { get; set; }
    }
}

namespace ESPlus.Application.P2PSession
{
    internal class P2PUdpProbeContract
    {
        public P2PUdpProbeContract()
        {
        }

        public P2PUdpProbeContract(System.Net.IPEndPoint receiverIPE)
        {
            // Converted to AgileIPE, the type the property holds.
            this.ReceiverIPE = new AgileIPE(receiverIPE);
        }

        /// <summary>
        /// 探测所发往的地址.
        /// </summary>
        public AgileIPE ReceiverIPE { get; set; }
    }
}
