/*
 * Adds a fixed-size header buffer to the base receiver for one client connection. The stream, the
 * address and the callback that receives each complete message pass straight to the base class.
 */
using System.Net;
using System.Net.Sockets;

using ESBasic;

using Protocol;
using Sessions;

namespace Net.Connections
{   
    /// <summary>
    /// 保存服务器端接收到的Client端的消息包.
    /// </summary>
    internal sealed class HeaderedConnection : AbstractMessageReceiver
    {
        private byte[] headerBuffer;

        /// <summary>
        /// 保存服务器端接收到的Client端的消息包.
        /// </summary>
        /// <param name="net_Stream">用于接收消息.</param>
        /// <param name="address">接入对方的地址.</param>
        /// <param name="headerLength">协议头长度.</param>
        /// <param name="pointer">获得完整消息对象.</param>
        public HeaderedConnection(NetworkStream net_Stream, IPEndPoint address, int headerLength, CbGeneric<ClientConnection, Message> pointer)
            : base(net_Stream, address, pointer)
        {
            // Sized once to headerLength and then reused. HeaderBuffer returns this same array, so
            // callers read each header directly into it.
            this.headerBuffer = new byte[headerLength]; 
        }

        /// <summary>
        /// 协议头缓冲区.
        /// </summary>
        public byte[] HeaderBuffer
        {
            get { return this.headerBuffer; }
        }
    }
}
