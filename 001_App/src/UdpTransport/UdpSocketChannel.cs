/*
 * Owns a UdpClient bound to a local endpoint. After Start, a background thread loops and hands
 * each received datagram and its sender to DatagramReceived. Send runs on the caller's thread.
 * Dispose sets the flag and closes the socket, which makes the pending Receive fail so the loop
 * ends.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using ESBasic;

namespace UdpTransport
{
    /// <summary>
    /// 绑定在本地端口上的UDP套接字：在自己的线程上接收数据报并交给DatagramReceived.
    /// </summary>
    internal class UdpSocketChannel : IDisposable
    {
        private readonly UdpClient udpClient;
        private volatile bool disposed;

        /// <summary>
        /// Binds on all local addresses; port 0 lets the system pick one, which Port then reports.
        /// </summary>
        public UdpSocketChannel(int port) : this(IPAddress.Any, port)
        {
        }

        public UdpSocketChannel(IPAddress address, int port)
        {
            this.udpClient = new UdpClient(new IPEndPoint(address, port));
        }

        public event CbGeneric<byte[], IPEndPoint> DatagramReceived;

        public int Port
        {
            get { return ((IPEndPoint)this.udpClient.Client.LocalEndPoint).Port; }
        }

        public void Start()
        {
            Thread thread = new Thread(this.Receive);
            thread.IsBackground = true;
            thread.Start();
        }

        public void Send(byte[] datagram, IPEndPoint remote)
        {
            this.udpClient.Send(datagram, datagram.Length, remote);
        }

        private void Receive()
        {
            while (!this.disposed)
            {
                try
                {
                    IPEndPoint remote = null;
                    byte[] datagram = this.udpClient.Receive(ref remote);
                    // Handlers run on the receive thread; if a handler throws, the exception is
                    // caught and the loop goes on.
                    this.DatagramReceived?.Invoke(datagram, remote);
                }
                catch (Exception)
                {
                }
            }
        }

        public void Dispose()
        {
            this.disposed = true;
            this.udpClient.Close();
        }
    }
}
