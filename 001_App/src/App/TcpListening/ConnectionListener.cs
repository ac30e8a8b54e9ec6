/*
 * Accepts TCP connections on IPv4, and on IPv6 as well when no address is given and the OS
 * supports it. Each accepted connection goes to ConnectionAccepted as a NetworkStream with its
 * remote endpoint. Start runs a licence check for a non-passive server before opening the
 * listeners, and the cycle engine then calls DoDetect repeatedly. Each pass either pauses the
 * listeners while authorization fails or the connection limit is reached, or accepts at most one
 * pending socket, configures it and dispatches it. A non-passive server needs SetConnectionTracker
 * before Start, since DoDetect reads the tracker's count.
 */
using System;
using System.Net.Sockets;
using System.Net;
using System.Security.Cryptography;
using System.Threading;

using ESBasic;
using ESBasic.Loggers;
using ESBasic.Threading.Engines;
using ESBasic.Helpers;

using Licensing;
using App.Connections.Monitoring;

namespace App.TcpListening
{
    /// <summary>
    /// Tcp Socket的监听器。
    /// </summary>
    internal sealed class ConnectionListener : BaseCycleEngine, IDisposable
    {
        ServerAuthenticator authenticator;//在此指定进行权限验证的类。
        /// <summary>
        /// Authorization outcomes and failed start checks are written to this log file in the
        /// application base directory.
        /// </summary>
        private IAgileLogger logger = new FileAgileLogger(AppDomain.CurrentDomain.BaseDirectory + TextCodec.DecodeBase64Unicode("RQBTAEYAXwBBAHUAdABoAG8AcgBpAHoAZQBkAEUAcgByAG8AcgAuAHQAeAB0AA=="));
        /// <summary>
        /// Replaced in the constructor: int.MaxValue for a passive server, otherwise
        /// connectionLimit.
        /// </summary>
        int maxConnectionCount = 10;
        bool isPassiveServer = false;

        /// <summary>
        /// 构造器。
        /// </summary>
        internal ConnectionListener(int port, bool passiveServer, string ip)
        {
            listenerV4 = null;
            listenerV6 = null;

            // The trigger invokes the ConnectionAccepted handlers, synchronously or
            // asynchronously, and is given an empty logger.
            eventSafeTrigger = new EventSafeTrigger(new EmptyAgileLogger(), "ESFramework.AgileTcpListener");
            isListening = false;

            asyncDispatch = false;
            sendBufferSize = 8*1024;
            receiveBufferSize = 8 * 1024;
            // The connection cap for a non-passive server; DoDetect compares the tracker's count
            // against it through maxConnectionCount.
            connectionLimit = 1000000;
            authKey = TextCodec.DecodeBase64Unicode("RgBaAEMASgA=");
            serialNumber = TextCodec.DecodeBase64Unicode("VQAzAFQALQBFADMAMwA=");
            authCheckEnabled = true;
            // Set to LicenceServer here and not changed anywhere else in the class, so of the
            // three mode checks in Start only the LicenceServer one runs.
            authMode = AuthMode.LicenceServer;

            idleSleepMs = 10;

            //建立用户许可权限验证器。
            authenticator = new ServerAuthenticator(authKey, authMode == AuthMode.SecurityDog);
            // The authenticator receives true only in SecurityDog mode, so it gets false with the
            // mode set above. Its result handler is attached, and the authenticator is started,
            // only for a non-passive server with checking enabled; a passive server never starts
            // it.
            if (!passiveServer && authCheckEnabled)
            {
                authenticator.AuthorizationChecked += delegate(bool CurServerInstanceAuthorized, bool HasPrivitalEndpoint)
                {
                    // The hint stays empty unless the endpoint flag is false, and it is appended
                    // to whichever message is logged.
                    string hint = HasPrivitalEndpoint ? "" : "No PrivitalEndpoint end, please check!";
                    if (!CurServerInstanceAuthorized || !HasPrivitalEndpoint)
                    {
                        logger.LogWithTime(TextCodec.DecodeBase64Unicode("QwB1AHIAcgBlAG4AdAAgAHMAZQByAHYAZQByACAAaQBuAHMAdABhAG4AYwBlACAAaQBzACAAbgBvAHQAIABhAHUAdABoAG8AcgBpAHoAZQBkACAAIQAgAA==") + hint);

                    }
                    else
                    {
                        logger.LogWithTime(TextCodec.DecodeBase64Unicode("QwB1AHIAcgBlAG4AdAAgAHMAZQByAHYAZQByACAAaQBuAHMAdABhAG4AYwBlACAAaABhAHMAIABiAGUAZQBuACAAYQB1AHQAaABvAHIAaQB6AGUAZAAgACEAIAA=") + hint);

                    }
                };
                authenticator.Start();
            }

            // A no-op handler keeps connectionAccepted non-null before any real subscriber is
            // added.
            ConnectionAccepted += new CbGeneric<NetworkStream, EndPoint>(delegate { });

            isPassiveServer = passiveServer;
            // Example: a non-passive server keeps the 1000000 limit set above, while a passive
            // server uses int.MaxValue and also skips the whole check in DoDetect.
            maxConnectionCount = passiveServer ? int.MaxValue : this.connectionLimit; //被动服务器的情况下，没有连接数限制。

            // A given IP string yields a single listener bound to that address; IPAddress.Parse
            // throws on a string that is not a valid address.
            if (ip != null)
            {
                listenerV4 = new TcpListener(System.Net.IPAddress.Parse(ip), port);
            }
            else//Listen al local IPs.
            {
                listenerV4 = new TcpListener(IPAddress.Any, port);
                // Without an address, the IPv4 listener binds to all interfaces, and an IPv6
                // listener is added only when the OS supports IPv6.
                if (Socket.OSSupportsIPv6)
                {
                    listenerV6 = new TcpListener(IPAddress.IPv6Any, port);

                }
            }
            //假如一个Server死掉，一个新的server启动，之前的连接处理完毕就应该释放。

            listenerV4.Server.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, passiveServer);
            // Address reuse is switched on only for a passive server; for any other server the
            // option is set to false. The same value is applied to the IPv6 listener.
            if (listenerV6 != null)
            {
                listenerV6.Server.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, passiveServer);
            }
        }

        /// <summary>
        /// Tracks whether the listeners are started; DoDetect changes it when it pauses or resumes
        /// accepting.
        /// </summary>
        bool isListening;//Server是否正在运行。
        private TcpListener listenerV4;//For IPV4
        private TcpListener listenerV6; //For IPV6

        private EventSafeTrigger eventSafeTrigger;
        private CbGeneric<NetworkStream, EndPoint> connectionAccepted;//action
        /// <summary>
        /// 当接受到连接后触发。
        /// </summary>
        internal event CbGeneric<NetworkStream, EndPoint> ConnectionAccepted
        {
            add
            {
                connectionAccepted = (CbGeneric<NetworkStream, EndPoint>)Delegate.Combine(connectionAccepted, value);
            }
            remove
            {
                connectionAccepted = (CbGeneric<NetworkStream, EndPoint>)Delegate.Remove(connectionAccepted, value);
            }
        }

        /// <summary>
        /// Server是否正在监听。
        /// </summary>
        internal bool GetIsListening()
        {
            return isListening;
        }

        private ConnectionMonitor connectionTracker = null; //现在只是为了验证权限，而进行的传递。
        /// <summary>
        /// 目前通过该方法传入ConnectionTracker以供验证权限。
        /// </summary>
        internal void SetConnectionTracker(ConnectionMonitor tracker)
        {
            connectionTracker = tracker;
        }

        private bool asyncDispatch;
        /// <summary>
        /// 当接受到连接后是否使用异步触发模式？设置前先确保没有任何订阅者（应该在监听开始前设置）。
        /// 默认为false。
        /// </summary>
        internal bool GetAsyncDispatch()
        {
            return asyncDispatch;
        }

        internal void SetAsyncDispatch(bool value)
        {
            asyncDispatch = value;
        }

        private int sendBufferSize;
        /// <summary>
        /// 监听Socket的发送数据缓存，默认为8k。
        /// </summary>
        internal int GetSendBufferSize()
        {
            return sendBufferSize;
        }

        internal void SetSendBufferSize(int value)
        {
            sendBufferSize = value;
        }

        private int receiveBufferSize;
        /// <summary>
        /// 监听Socket的接收数据缓存，默认为8k。
        /// </summary>
        internal int GetReceiveBufferSize()
        {
            return receiveBufferSize;
        }

        internal void SetReceiveBufferSize(int value)
        {
            receiveBufferSize = value;
        }



        #region 客户端认证管理。

        //authorization。
        private int connectionLimit;

        #region 用于权限管理的属性。

        private string authKey;
        private string serialNumber;

        private bool authCheckEnabled;

        private AuthMode authMode = AuthMode.LicenceServer;

        #endregion
        #endregion

        #region override

        /// <summary>
        /// When a non-passive server fails its check, Start returns without starting anything, so
        /// isListening stays false and the cycle engine is not started.
        /// </summary>
        public override void Start()
        {
            if (!isPassiveServer)
            {
                //Server开始之前先认证。
                if (authMode == AuthMode.LicenceServer)
                {
                    bool passed = authenticator.VerifyInstance();
                    if (!passed)
                    {
                        logger.LogWithTime(TextCodec.DecodeBase64Unicode("QwB1AHIAcgBlAG4AdAAgAHMAZQByAHYAZQByACAAaQBuAHMAdABhAG4AYwBlACAAbQB1AHMAdAAgAHIAdQBuACAAbwBuACAAaQBuAHQAZQByAG4AZQB0ACAAIQAgAA=="));
                        return;
                    }
                }

                if (authMode == AuthMode.SecurityDog)
                {
                    string failureDetail = null;
                    bool passed = SharedMemory.SecurityDogVerifier.TryVerifyChannel(authKey, out failureDetail);
                    if (!passed)
                    {
                        logger.LogWithTime(TextCodec.DecodeBase64Unicode("RgBhAGkAbABlAGQAIAB0AG8AIAB2AGUAcgBpAGYAeQAgAFMAZQBjAHUAcgBpAHQAeQAgAEQAbwBnACAAZgBvAHIAIABDAHUAcgByAGUAbgB0ACAAcwBlAHIAdgBlAHIAIABpAG4AcwB0AGEAbgBjAGUALgAgAA==") + failureDetail);
                        return;
                    }
                }
                if (authMode == AuthMode.MachineCode)
                {
                    bool passed = MachineLicense.MachineCodeVerifier.VerifyMachineCode(serialNumber);
                    if (!passed)
                    {
                        logger.LogWithTime(TextCodec.DecodeBase64Unicode("UwBOACAAbwBmACAAYwB1AHIAcgBlAG4AdAAgAHMAZQByAHYAZQByACAAaQBuAHMAdABhAG4AYwBlACAAaQBzACAAaQBuAHYAYQBsAGkAZAAgACEAIAA="));
                        return;
                    }
                }
            }

            // The listeners open before the engine starts, so the first DoDetect pass finds them
            // running.
            listenerV4.Start();
            if (listenerV6 != null)
            {
                listenerV6.Start();
            }

            isListening = true;
            DetectSpanInSecs = 0; //没有Socket的时候，用户可能会监听配置文件的变化以判断权限，这时就要尽快检测到权限更改。
            base.Start();

        }

        /// <summary>
        /// Stop does not release the listener sockets; Dispose closes them.
        /// </summary>
        public override void Stop()
        {
            base.Stop();
            listenerV4.Stop();
            if (listenerV6 != null)
            {
                listenerV6.Stop();
            }
            isListening = false;
        }


        int idleSleepMs = 10;//毫秒
        /// <summary>
        /// One cycle of the accept loop; every path that does not throw returns true.
        /// </summary>
        protected override bool DoDetect()
        {
            Socket socket = null;
            try
            {
                // A passive server may always accept; any other server needs a positive
                // authorization and a connection count below the limit. Example: with 1000000
                // tracked connections and the default limit, canAccept is false.
                bool canAccept = true;
                if (!isPassiveServer)
                {
                    //生命周期结束或流量超标。
                    canAccept = authenticator.IsAuthorized() && connectionTracker.GetConnectionCount() < maxConnectionCount;
                }
                if (!canAccept) //生命周期结束或流量超标。.
                {
                    if (isListening)
                    {
                        // The listeners are closed while accepting is refused, so new clients are
                        // not left queued; the sleep below keeps the loop from spinning.
                        listenerV4.Stop();
                        if (listenerV6 != null)
                        {
                            listenerV6.Stop();
                        }
                        isListening = false;
                    }
                    Thread.Sleep(idleSleepMs);
                    return true;
                }

                // The listeners are reopened on the first pass after accepting becomes allowed
                // again.
                if (!isListening)
                {
                    listenerV4.Start();
                    if (listenerV6 != null)
                    {
                        listenerV6.Start();
                    }
                    isListening = true;
                }

                // IPv4 is checked first and at most one socket is accepted per pass, so when both
                // listeners have pending clients the IPv6 client waits for the next pass.
                if (listenerV4.Pending())
                {
                    socket = listenerV4.AcceptSocket();
                }
                else if (listenerV6 != null && listenerV6.Pending())
                {
                    socket = listenerV6.AcceptSocket();
                }
                else
                {
                    // With nothing pending, the loop sleeps for idleSleepMs, 10 ms by default.
                    Thread.Sleep(idleSleepMs);
                    return true;
                }


                //Set the KeepAlive for the socket
                byte[] keepAlive = CreateKeepAliveOptions(1, 20000, 2000);//The settings will send probes after the connection is Idle in 20 seconds and send a response every 2 seconds
                socket.IOControl(IOControlCode.KeepAliveValues, keepAlive, null);
                //互相发送被认为是有效连接是发送的数据量，默认为8192，现在修改如下。
                socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.SendBuffer, this.sendBufferSize);
                socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReceiveBuffer, this.receiveBufferSize);

                // The stream owns the socket, so closing the stream also closes the socket.
                NetworkStream ns = new NetworkStream(socket, true);

                // Either way the same handler list receives the stream and the remote endpoint;
                // only the calling mode differs.
                if (asyncDispatch)//异步模式
                {
                    eventSafeTrigger.ActionAsyn(Define.EmptyEventID, connectionAccepted, ns, socket.RemoteEndPoint);
                }
                else //同步模式
                {
                    eventSafeTrigger.Action(Define.EmptyEventID, connectionAccepted, ns, socket.RemoteEndPoint);
                }
                return true;
            }
            catch (Exception ee)
            {
                // A socket is non-null only after a successful accept, so an error while
                // configuring or dispatching closes that one connection and the loop goes on.
                if (socket != null) //接受后设置失败（如对方已断开）：关闭该连接，继续监听。
                {
                    socket.Close();
                    return true;
                }
                // Errors before any accept, such as a missing connection tracker or a listener
                // that fails to start, return false to the engine.
                return false;
            }
        }

        #endregion


        /// <summary>
        /// Gets a 12 byte array that represents the int,int,int inputs as 3 4-byte integers.
        /// bytes 0-3 are GetBytes(onOff)
        /// bytes 4-7 are GetBytes(keepAliveTime)
        /// bytes 8-11 are GetBytes(keepAliveInterval)
        /// </summary>
        internal static byte[] CreateKeepAliveOptions(int onOff, int keepAliveTime, int keepAliveInterval)
        {
            // BitConverter writes each int in the machine's byte order.
            byte[] options = new byte[12];
            BitConverter.GetBytes(onOff).CopyTo(options, 0);
            BitConverter.GetBytes(keepAliveTime).CopyTo(options, 4);
            BitConverter.GetBytes(keepAliveInterval).CopyTo(options, 8);

            return options;
        }

        #region IDisposable 成员

        /// <summary>
        /// Closes the underlying listener sockets without stopping the engine, which Stop handles.
        /// </summary>
        public void Dispose()
        {
            listenerV4.Server.Close();
            if (listenerV6 != null)
            {
                listenerV6.Server.Close();
            }
        }

        #endregion
    }
}
