/*
 * Numbers the P2P session messages 60101 through 60108, separate from the custom-information and
 * file-transfer ranges.
 */
namespace ESPlus.Application.P2PSession
{
    /// <summary>
    /// P2P会话的消息类型.
    /// </summary>
    internal class P2PSessionMessageTypeRoom
    {
        private const int StartKey = 60100;

        public int P2PLogon { get { return StartKey + 1; } }

        public int ReqUserData { get { return StartKey + 2; } }

        public int InviteTcpP2P { get { return StartKey + 3; } }

        public int GetMyPublicIPE { get { return StartKey + 4; } }

        public int ReceiveUdpP2PProbe { get { return StartKey + 5; } }

        public int GetMyPublicUdpPort { get { return StartKey + 6; } }

        /// <summary>
        /// 发给另一用户，服务器按目的用户转发.
        /// </summary>
        public int InviteUdpP2P { get { return StartKey + 7; } }

        /// <summary>
        /// 经UDP直接发给另一用户的探测.
        /// </summary>
        public int P2PUdpProbe { get { return StartKey + 8; } }

        /// <summary>
        /// 服务器的P2PMessageHandler处理的消息类型.
        /// </summary>
        public bool Contains(int messageType)
        {
            // Matches 60101–60106 only. InviteUdpP2P (60107) and P2PUdpProbe (60108) fall outside
            // it, the first being forwarded by destination and the second travelling directly
            // between peers over UDP.
            return messageType > StartKey && messageType <= StartKey + 6;
        }
    }
}
