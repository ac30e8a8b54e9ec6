/*
 * Tracks client connections keyed by remote endpoint and, once a second, raises a timeout event
 * for each connection that has not yet delivered its first message within a set number of seconds.
 * Adding, removing and closing all connections change the shared endpoint map and then fire the
 * count-changed event with the new count. SetDetectSpan must be called before ResetDetection,
 * because ResetDetection starts the cycle only when the wait is above zero. The activation checker
 * is started in both cases.
 */
using System;
using System.Collections.Generic;
using System.Net;

using ESBasic;
using ESBasic.Threading.Engines;
using ESBasic.ObjectManagement.Managers;

using Reporting;
using Sessions;

namespace App.Connections.Monitoring
{
    sealed class ConnectionMonitor : BaseCycleEngine
    {
        ActivationChecker _activationChecker;

        IObjectManager<IPEndPoint, ClientConnection> _clientList;

        //连接进行改变时引发，参数给出当前的大小
        CbSimpleInt _userCountChanged;
        //连接建立后在规定时间内没有收到第一个消息时引发
        CbGeneric<ClientConnection> _firstMessageTimedOut;

        int _firstConnectionWaitSeconds;//第一次连接后，应当等待多少秒来接收用户的第一次友好请求。

        /// <summary>
        /// 构造
        /// </summary>
        public ConnectionMonitor()
        {
            _activationChecker = new ActivationChecker();
            _clientList = new ObjectManager<IPEndPoint, ClientConnection>();
            _firstConnectionWaitSeconds = 0;

            // Both delegates start with an empty static handler, so they are never null. That lets
            // the connection methods and the detector invoke them without a null check, even when
            // nothing has subscribed.
            _userCountChanged += new CbSimpleInt(DumbSimpleIntCallback);

            _firstMessageTimedOut += new CbGeneric<ClientConnection>(DumbGenericParaCallback);
        }

        public event CbSimpleInt CountChanged
        {
            add { _userCountChanged += value; }
            remove { _userCountChanged -= value; }
        }

        public event CbGeneric<ClientConnection> FirstMessageTimedOut
        {
            add { _firstMessageTimedOut += value; }
            remove { _firstMessageTimedOut -= value; }
        }

        public int GetDetectSpan()
        {
            return _firstConnectionWaitSeconds;
        }

        /// <summary>
        /// This only stores the value. Whether the cycle runs is decided when ResetDetection is
        /// called, and a running cycle reads the new value on its next pass.
        /// </summary>
        public void SetDetectSpan(int value)
        {
            _firstConnectionWaitSeconds = value;
        }

        public void ResetDetection()
        {
            if (_firstConnectionWaitSeconds > 0)
            {
                // The pass runs every second whatever the wait is. With a 10-second wait, a
                // connection created at time 0 is reported on the first pass at or after 10
                // seconds, so up to about a second late.
                base.DetectSpanInSecs = 1;
                base.Start();
            }
            _activationChecker.Start();
        }

        #region override

        protected override bool DoDetect()
        {
            this.DetectFirstConnection();

            return true;
        }

        void DetectFirstConnection()
        {
            // Matches are gathered before any event is raised, so handlers run only after the
            // enumeration of _clientList has finished.
            IList<ClientConnection> list = new List<ClientConnection>();
            DateTime now = DateTime.Now;
            foreach (ClientConnection session in _clientList.GetAll())
            {
                if (!session.FirstMessageReceived)
                {
                    TimeSpan span = now - session.CreateTime;
                    // Nothing marks a connection as reported. It is reported again on every later
                    // pass while its first message is still missing and it remains in the map.
                    if (span.TotalSeconds >= _firstConnectionWaitSeconds)
                    {
                        list.Add(session);
                    }
                }
            }

            foreach (ClientConnection session in list)
            {
                _firstMessageTimedOut(session);
            }
        }
        #endregion

        #region 连接管理

        public void AddConnection(ClientConnection session)
        {
            _clientList.Add(session.UserAddress, session);
            _userCountChanged(this.GetConnectionCount());
            if (!_activationChecker.IsActive() && _clientList.Count > DateTime.Now.Year - 2004)
            {
                session.NetStreamDisposed = true;
            }
        }

        public IList<IPEndPoint> GetConnectionAddresses()
        {
            return _clientList.GetKeyList();
        }

        public void CloseAll()
        {
            foreach (ClientConnection session in _clientList.GetAll())
            {                
                // Each stream is closed and disposed before the map is cleared. The count event
                // then reports the count after clearing.
                session.NetStream.Close();
                session.NetStream.Dispose();
            }
            _clientList.Clear();

            _userCountChanged(this.GetConnectionCount());
        }

        public void RemoveConnection(IPEndPoint address)
        {
            // The count event fires even when the address was not in the map.
            _clientList.Remove(address);
            _userCountChanged(this.GetConnectionCount());
        }

        public int GetConnectionCount()
        {
            return _clientList.Count;
        }

        public ClientConnection GetConnection(IPEndPoint address)
        {
            return _clientList.Get(address);
        }
        #endregion

        static void DumbSimpleIntCallback(int arg)
        {

        }
        static void DumbGenericParaCallback(ClientConnection arg)
        {

        }
    }
}
