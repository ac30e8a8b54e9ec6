using System;
using ESFramework;
using ESFramework.Core;

namespace ESPlus.Application.P2PSession.Passive
{
    /// <summary>
    /// 到一个用户的P2P通道.
    /// </summary>
    internal class P2PChannelState
    {
        public P2PChannelState(string destUserID, ProtocolType protocolType, AgileIPE destIPE, DateTime createTime, bool enabled)
        {
            this.DestUserID = destUserID;
            this.ProtocolType = protocolType;
            this.DestIPE = destIPE;
            this.CreateTime = createTime;
            this.Enabled = enabled;
        }

        public string DestUserID { get; private set; }

        public ProtocolType ProtocolType { get; private set; }

        public AgileIPE DestIPE { get; private set; }

        public DateTime CreateTime { get; private set; }

        public bool Enabled { get; set; }

        /// <summary>
        /// 经该通道发出的消息数.
        /// </summary>
        public int SentCount { get; private set; }

        public void MessageSent()
        {
            this.SentCount++;
        }
    }

    /// <summary>
    /// 一个UDP会话的状态.
    /// </summary>
    internal class UdpSessionState
    {
        private readonly int availableBufferSize;

        public UdpSessionState(int availableBufferSize)
        {
            this.availableBufferSize = availableBufferSize;
        }

        /// <summary>
        /// 一个数据报可携带的最大字节数.
        /// </summary>
        public int GetAvailableBufferSize()
        {
            return this.availableBufferSize;
        }
    }

    internal interface IP2PController
    {
        P2PChannelState GetP2PChannelState(string userID);
    }
}
