/*
 * Wraps one TCP connection's network stream and peer address, with state flags that other code
 * sets. Send serialises writes by locking on the stream. Setting NetStreamDisposed to true closes
 * the stream.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;

namespace Sessions
{
    /// <summary>
    /// 一个TCP连接：对方地址、网络流及其状态.
    /// </summary>
    internal class ClientConnection
    {
        private readonly NetworkStream netStream;
        private readonly IPEndPoint userAddress;
        /// <summary>
        /// Taken in local time when this object is built, not when the socket connected.
        /// </summary>
        private readonly DateTime createTime = DateTime.Now;
        private volatile bool netStreamDisposed;

        public ClientConnection(NetworkStream netStream, IPEndPoint userAddress)
        {
            this.netStream = netStream;
            this.userAddress = userAddress;
        }

        public NetworkStream NetStream
        {
            get { return this.netStream; }
        }

        public IPEndPoint UserAddress
        {
            get { return this.userAddress; }
        }

        public DateTime CreateTime
        {
            get { return this.createTime; }
        }

        /// <summary>
        /// 是否已收到对方的第一个消息.
        /// </summary>
        public bool FirstMessageReceived { get; protected set; }

        /// <summary>
        /// 是否已在该连接上登录成功.
        /// </summary>
        public bool LoggedOn { get; set; }

        /// <summary>
        /// 置为true即关闭网络流.
        /// </summary>
        public bool NetStreamDisposed
        {
            get { return this.netStreamDisposed; }
            // Setting false only clears the flag; a closed stream is not reopened.
            set
            {
                this.netStreamDisposed = value;
                if (value)
                {
                    this.netStream.Close();
                }
            }
        }

        /// <summary>
        /// 写出数据；连接已断开时丢弃.
        /// </summary>
        public void Send(byte[] data)
        {
            // Write failures from a broken or closed stream are swallowed, so the data is dropped
            // without notice. Other exceptions, such as one from a null data array, propagate.
            try
            {
                // The lock keeps concurrent Send calls from interleaving their bytes on the
                // stream.
                lock (this.netStream)
                {
                    this.netStream.Write(data, 0, data.Length);
                }
            }
            catch (IOException)
            {
            }
            catch (ObjectDisposedException)
            {
            }
        }
    }
}
