/*
 * Tracks which users are online on one server engine, looking them up by user ID or by remote
 * endpoint, and raises events as users connect, disconnect, time out or are pushed out. Once the
 * engine and settings are in place, Initialize wires the heartbeat checker and the engine's events
 * to private handlers. A bound connection or a bind request registers a user, and received
 * messages (and sent ones when enabled) refresh its heartbeat. The engine's disconnect event
 * unregisters it. Timeouts and forced logouts only close the connection; removing the entry is
 * left to the disconnect handler.
 */
using System;
using System.Collections.Generic;
using ESFramework;
using ESFramework.Server.UserManagement;
using System.Net;
using ESFramework.Server;
using ESBasic;
using ESBasic.Threading.Application;
using ESBasic.Helpers;
using ESBasic.Loggers;
using App.UserSessions;

namespace App.UserManagement
{
    /// <summary>
    /// Implements both manager interfaces over a single registry, so every public query reads the
    /// same onlineUser state that the engine handlers change.
    /// </summary>
    internal class UserSessionManager : IUserManager, IPlatformUserManager
    {
        #region 构造函数
        /// <summary>
        /// 构造函数
        /// </summary>
        public UserSessionManager()
        {
        }
        #endregion

        #region 用户增减变化事件
        /// <summary>
        /// 在线用户增减变化的触发器
        /// </summary>
        private EventSafeTrigger eventSafeTrigger = new EventSafeTrigger(new EmptyAgileLogger(), TextCodec.DecodeBase64Unicode("RQBTAEYAcgBhAG0AZQB3AG8AcgBrAC4AUwBlAHIAdgBlAHIALgBVAHMAZQByAE0AYQBuAGEAZwBlAG0AZQBuAHQALgBVAHMAZQByAE0AYQBuAGEAZwBlAHIA"));

        /// <summary>
        /// 在线用户列表
        /// </summary>
        private UserRegistry onlineUser = new UserRegistry();
        #endregion

        #region 有用户掉线事件
        /// <summary>
        /// 有用户掉线
        /// </summary>
        public event CbGeneric<UserData, DisconnectedType> SomeOneDisconnected; 
        #endregion

        #region 有新用户连上事件
        /// <summary>
        /// 有新用户连上
        /// </summary>
        public event CbGeneric<UserData> SomeOneConnected; 
        #endregion

        #region 在线用户数变化事件
        /// <summary>
        /// 在线用户数变化
        /// </summary>
        public event CbGeneric<int> UserCountChanged; 
        #endregion

        #region P2PAddress变化事件
        /// <summary>
        /// P2PAddress变化即用户登录IP发生了变化（比如说从局域网掉线又重新上线）
        /// </summary>
        public event CbGeneric<string, P2PAddress> P2PAddressChanged; 
        #endregion

        #region UserTag改变事件
        /// <summary>
        /// UserTag改变事件
        /// </summary>
        public event CbGeneric<string, object> UserTagChanged;
        #endregion

        #region 有人超时

        /// <summary>
        /// 有人超时
        /// </summary>
        public event CbGeneric<UserData> SomeOneTimeOuted;
        #endregion

        #region 有人被强行退出

        /// <summary>
        /// 有人被强行退出
        /// </summary>
        public event CbGeneric<UserData> SomeOneBeingPushedOut;
        #endregion

        #region 新的连接被忽略事件
        /// <summary>
        /// 新的连接被忽略事件
        /// </summary>
        public event CbGeneric<string, IPEndPoint> NewConnectionIgnored;
        #endregion

        /// <summary>
        /// 日志输出
        /// </summary>
        protected IAgileLogger logger = new EmptyAgileLogger();

        #region IUserManager 成员
        /// <summary>
        /// 设置日志器
        /// </summary>
        public void SetLogger(IAgileLogger agileLogger)
        {
            // A null logger is ignored, so the current one (an empty logger at first) stays in
            // place.
            if (agileLogger != null)
            {
                this.logger = agileLogger;
                this.eventSafeTrigger.AgileLogger = agileLogger;
            } 
        }
         
        /// <summary>
        /// Starts as an empty displayer so the handlers can call it without null checks; assigning
        /// null through the property keeps the current displayer.
        /// </summary>
        private IUserDisplayer userDisplayer = new EmptyUserDisplayer();
        /// <summary>
        /// 用于显示用户登录信息
        /// </summary>
        public IUserDisplayer UserDisplayer  
        {
            set
            {
                if (value != null)
                {
                    this.userDisplayer = (value == null) ? new EmptyUserDisplayer() : value;
                } 
            }
        }

        /// <summary>
        /// 获取在线用户超时判定的时限。默认是30秒。
        /// </summary>
        public int GetHeartBeatSurviveSpan()
        {
            return this.reliveSpan;
        }

        /// <summary>
        /// 设置在线用户超时判定的时限。在Initialize之前设置有效。
        /// </summary>
        public void SetHeartBeatSurviveSpan(int span)
        {
            // The value is copied into the heartbeat checker only in Initialize, so setting it
            // later does not change the checker.
            this.reliveSpan = span;
        }
        //在线用户超时判定的时限。默认是30秒。
        private int reliveSpan = 30;

        /// <summary>
        /// With IgnoreNew, a second login from a different endpoint is refused and the existing
        /// session is kept; ReplaceOld drops the old session instead.
        /// </summary>
        private RelogonMode relogonMode = RelogonMode.IgnoreNew;
        /// <summary>
        /// 当用户重复登录时的行为。默认是忽略新的登录。
        /// </summary>
        public RelogonMode RelogonMode  
        {
            set
            {
                this.relogonMode = value;
            }
            get
            {
                return this.relogonMode;
            }
        }



        /// <summary>
        /// 当前在线用户数
        /// </summary>
        public int UserCount 
        {
            get
            {
                return this.onlineUser.GetCount();
            }
        }

        //通信引擎。
        private ServerEngine serverEngine = null;

        /// <summary>
        /// 绑定通信引擎
        /// </summary>
        /// <param name="engine"></param>
        public void SetEngine(ServerEngine engine)
        {  
            // Must be called before Initialize, which subscribes to this engine's events; with no
            // engine, Initialize throws a NullReferenceException. The engine also supplies
            // ServerID and closes connections.
            this.serverEngine = engine;
        }



        //向用户发送消息时是否也视为该用户活跃
        private bool registerOnSend = false;
        /// <summary>
        /// 向用户发送消息时是否也视为该用户活跃。
        /// </summary>
        public bool GetRegisterOnSend()
        {
            return this.registerOnSend;
        }

        /// <summary>
        /// 设置向用户发送消息时是否也视为该用户活跃。
        /// </summary>
        public void SetRegisterOnSend(bool registerOnSend)
        {
            // OnMessageSent reads this flag on every sent message, so it can be switched at any
            // time.
            this.registerOnSend = registerOnSend;
        }

       

        /// <summary>
        /// 开始计时超时。
        /// </summary>
        public void Initialize()
        {
            // The checker's spans and timeout handler are all set before its Initialize call.
            this.heartBeatChecker.DetectSpanInSecs = 5;  //每5秒判断一次是否有人下线
            this.heartBeatChecker.SurviveSpanInSecs = this.reliveSpan;
            this.heartBeatChecker.SomeOneTimeOuted += new ESBasic.CbSimpleStr(this.OnSomeOneTimeOuted);
            this.heartBeatChecker.Initialize();

            // Subscriptions happen once per call, so calling Initialize twice would deliver each
            // engine event to every handler twice.
            this.serverEngine.MessageReceived += new CbGeneric<MessageKind, Protocol.Message>(this.OnMessageReceived);
            this.serverEngine.MessageSent += new CbGeneric<IPEndPoint, Protocol.Message>(this.OnMessageSent);
            this.serverEngine.EngineDisposed += new CbGeneric<EngineDisposedArgs>(this.OnEngineDisposed);
            this.serverEngine.SomeOneDisconnected += new CbGeneric<IPEndPoint, DisconnectedType>(this.OnSomeOneDisconnected);
            this.serverEngine.ConnectionBound += new CbGeneric<IPEndPoint, string, ClientType>(this.OnConnectionBound);
        }

        void OnConnectionBound(IPEndPoint address, string id, ClientType clientType)
        {
            // Registration is keyed by the ID the engine bound to this connection; the heartbeat
            // starts right away so an idle connection can still time out.
            this.RegisterUser(id, address, clientType); //不管id是否登录。只要有连接送来，就放到 UserManager里。
            this.heartBeatChecker.RegisterOrActivate(id);
            this.userDisplayer.OnMessageReceived(id, 0); //00===TCP连接。
        }

        private IHeartBeatChecker heartBeatChecker = new HeartBeatChecker();


        /// <summary>
        /// 有用户超时。
        /// </summary>
        /// <param name="key"></param>
        private void OnSomeOneTimeOuted(string key)
        {
            // A timeout for an ID that is no longer registered is ignored.
            UserData userData = this.onlineUser.GetUserById(key);
            if (userData != null)
            {
                this.eventSafeTrigger.Action<UserData>(TextCodec.DecodeBase64Unicode("UwBvAG0AZQBPAG4AZQBUAGkAbQBlAE8AdQB0AGUAZAA="), this.SomeOneTimeOuted, userData);
                // The entry stays in the registry here; it is removed only when the engine's
                // disconnect event reaches UnregisterUser.
                this.serverEngine.CloseOneConnection(userData.Address, DisconnectedType.HeartBeatTimeout);
            } 
        } 


        
        //清理资源
        private void OnEngineDisposed(EngineDisposedArgs args)
        {
            // Drops all tracked state without raising any disconnect or count events.
            this.onlineUser.Clear();
            this.heartBeatChecker.Clear();
            this.userDisplayer.ClearAll();
        }

      

        private void OnSomeOneDisconnected(IPEndPoint remote, DisconnectedType reason)
        {
            // Reverse lookup from the endpoint; connections that were never registered or are
            // already removed give null and are dropped silently.
            string userID = this.onlineUser.GetUserIdByAddress(remote);
            if (userID == null)
            {
                return;
            }

            // Passes the engine's reason through to SomeOneDisconnected handlers.
            this.UnregisterUser(userID, reason);
        }

        private void OnMessageSent(IPEndPoint remote, Protocol.Message messageInfo)
        {
            //可能已经由于掉线或者被踢出被删除了。这里是异步的。
            string userID = this.onlineUser.GetUserIdByAddress(remote);
            if (userID == null)
            {
                return;
            }
             
            // Unless this flag is set, only received messages keep a user from timing out.
            if (this.registerOnSend) //有可能服务器控制程序会主动发消息（比如权限变化了）
            {
                this.heartBeatChecker.RegisterOrActivate(userID);
            }
            // The displayer is told of every message sent to a registered user, whatever the flag
            // says.
            this.userDisplayer.OnMessageSent(userID, messageInfo.Header.MessageType);
        }

        private void OnMessageReceived(MessageKind messageType, Protocol.Message messageInfo)
        {
            // Only bind requests register a user; the heartbeat and displayer calls below run for
            // every message, whether or not its sender is in the registry.
            if (messageType == MessageKind.RequestToBind)
            {
                this.RegisterUser(messageInfo.Header.UserID, messageInfo.SourceAddress, messageInfo.Header.ClientType);
            }
            this.heartBeatChecker.RegisterOrActivate(messageInfo.Header.UserID);
            this.userDisplayer.OnMessageReceived(messageInfo.Header.UserID, messageInfo.Header.MessageType);
        }

        /// <summary>
        /// Handles three cases. Suppose user "a" is online at endpoint A and binds from endpoint B.
        /// With ReplaceOld, A is invalidated, the pushed-out event fires and "a" is unregistered;
        /// the check below then adds "a" at B and raises connected and count events. With
        /// IgnoreNew, the ignored event fires, B is closed, and "a" stays registered, so nothing is
        /// added. If the endpoint is unchanged, nothing happens.
        /// </summary>
        private void RegisterUser(string userID, IPEndPoint address, ClientType clientType)
        {
            try
            {
                UserData userData = this.onlineUser.GetUserById(userID);
                if (userData != null) //说明已经在登录列表中。
                {
                    // IPEndPoint.Equals compares both address and port, so a new port from the
                    // same host counts as a different endpoint.
                    if (!userData.Address.Equals(address)) //并且地址不一样
                    {
                        if (this.relogonMode == RelogonMode.ReplaceOld)  //顶掉原先的
                        {
                            // The old connection is invalidated first, then the pushed-out event
                            // fires, then UnregisterUser removes the old entry so the check below
                            // adds the new one.
                            this.serverEngine.InvalidateConnection(userData.Address); 
                            this.eventSafeTrigger.Action<UserData>(TextCodec.DecodeBase64Unicode("UwBvAG0AZQBPAG4AZQBCAGUAaQBuAGcAUAB1AHMAaABlAGQATwB1AHQA"), this.SomeOneBeingPushedOut, userData);
                            this.UnregisterUser(userID, DisconnectedType.BeingPushedOut);
                        }
                        else  //忽略新的登录
                        { 
                            this.eventSafeTrigger.Action<string, IPEndPoint>("", this.NewConnectionIgnored, userID, address);
                            this.serverEngine.CloseOneConnection(address, DisconnectedType.NewConnectionIgnored);
                        }
                    }
                }

                // Runs after the duplicate handling and adds the user when it is new or when
                // ReplaceOld has just removed the old entry.
                if (!this.onlineUser.ContainsUserId(userID))
                {
                    // Stamps the login time and this engine's ServerID on the new entry.
                    UserData userInfo = new UserData(userID, address, this.serverEngine.ServerID, clientType, DateTime.Now);
                    this.onlineUser.AddUser(userInfo);
                    this.userDisplayer.AddUser(userID, clientType, address.ToString());
                    this.eventSafeTrigger.Action<UserData>(TextCodec.DecodeBase64Unicode("UwBvAG0AZQBPAG4AZQBDAG8AbgBuAGUAYwB0AGUAZAA="), this.SomeOneConnected, userInfo);
                    // The count is read after the add, so handlers get the new total.
                    this.eventSafeTrigger.Action<int>(TextCodec.DecodeBase64Unicode("VQBzAGUAcgBDAG8AdQBuAHQAQwBoAGEAbgBnAGUAZAA="), this.UserCountChanged, this.onlineUser.GetCount());
                }

            }
            catch (Exception ee)
            {
                // The exception is logged at High level and not rethrown, so it never reaches the
                // engine event that called this method.
                this.logger.Log(ee, TextCodec.DecodeBase64Unicode("RQBTAEYAcgBhAG0AZQB3AG8AcgBrAC4AUwBlAHIAdgBlAHIALgBVAHMAZQByAE0AYQBuAGEAZwBlAG0AZQBuAHQALgBVAHMAZQByAE0AYQBuAGEAZwBlAHIALgBSAGUAZwBpAHMAdABlAHIAVQBzAGUAcgA="), ErrorLevel.High);
            }

        }

        /// <summary>
        /// An unknown ID returns early, so repeated calls for the same user raise no duplicate
        /// events.
        /// </summary>
        private void UnregisterUser(string userID, DisconnectedType reason)
        {
            try
            {
                UserData userinfo = this.onlineUser.GetUserById(userID);
                if (userinfo == null)
                {
                    return;
                }
                // The user is removed from the registry, heartbeat checker and displayer before
                // any event fires, so SomeOneDisconnected handlers already see the user offline
                // and the reduced count.
                this.onlineUser.RemoveUser(userID);
                this.heartBeatChecker.Unregister(userID);
                this.userDisplayer.RemoveUser(userID, "");
                this.eventSafeTrigger.Action<UserData, DisconnectedType>(TextCodec.DecodeBase64Unicode("UwBvAG0AZQBPAG4AZQBEAGkAcwBjAG8AbgBuAGUAYwB0AGUAZAA="), this.SomeOneDisconnected, userinfo, reason);
                this.eventSafeTrigger.Action<int>(TextCodec.DecodeBase64Unicode("VQBzAGUAcgBDAG8AdQBuAHQAQwBoAGEAbgBnAGUAZAA="), this.UserCountChanged, this.onlineUser.GetCount());
            }
            catch (Exception ee)
            {
                // As in RegisterUser, the failure is logged and not rethrown.
                this.logger.Log(ee, TextCodec.DecodeBase64Unicode("RQBTAEYAcgBhAG0AZQB3AG8AcgBrAC4AUwBlAHIAdgBlAHIALgBVAHMAZQByAE0AYQBuAGEAZwBlAG0AZQBuAHQALgBVAHMAZQByAE0AYQBuAGEAZwBlAHIALgBVAG4AcgBlAGcAaQBzAHQAZQByAFUAcwBlAHIA"), ErrorLevel.High);
            }
        }

        /// <summary>
        /// 用户已在其他服务器登录，将其从本服务器强行退出。
        /// </summary>
        /// <param name="userID"></param>
        /// <param name="generationID"></param>
        public void LogonOtherServer(string userID, string generationID)
        {
            // Does nothing for a user who is not online here.
            UserData userData = this.onlineUser.GetUserById(userID);
            if (userData == null)
            {
                return;
            }
            this.eventSafeTrigger.Action<UserData>(TextCodec.DecodeBase64Unicode("UwBvAG0AZQBPAG4AZQBCAGUAaQBuAGcAUAB1AHMAaABlAGQATwB1AHQA"), this.SomeOneBeingPushedOut, userData);
            // Only closes the connection; the entry is removed when the disconnect event for that
            // endpoint reaches UnregisterUser.
            this.serverEngine.CloseOneConnection(userData.Address, DisconnectedType.BeingPushedOut);
        }

        /// <summary>
        /// 获取用户对象。
        /// </summary>
        /// <param name="userID"></param>
        /// <returns>用户不在线则返回null。</returns>
        public UserData GetUserData(string userID)
        {
           return this.onlineUser.GetUserById(userID);
        }

        /// <summary>
        /// 用户是否在线
        /// </summary>
        /// <param name="userID"></param>
        /// <returns></returns>
        public bool IsUserOnLine(string userID)
        {
            return this.onlineUser.ContainsUserId(userID);
        }

        /// <summary>
        /// Gets the user address.
        /// </summary>
        /// <param name="userID">The user ID.</param>
        /// <returns></returns>
        public IPEndPoint GetUserAddress(string userID)
        {
            // Returns null when the user is offline.
            UserData userData = this.onlineUser.GetUserById(userID);
            if (userData == null)
            {
                return null;
            }
            return userData.Address;
        }

        /// <summary>
        /// 获取在线用户ID列表
        /// </summary>
        /// <returns></returns>
        public List<string> GetOnlineUserList()
        {
            return this.onlineUser.GetUserIds();
        }

        /// <summary>
        /// 选择在线用户。
        /// </summary>
        /// <param name="userIDs"></param>
        /// <returns></returns>
        public List<string> SelectOnlineUserFrom(IEnumerable<string> userIDs)
        {
            // Always returns a new list; null input gives an empty one. Duplicates in the input
            // are kept: ["a","a","b"] with only "a" online gives ["a","a"].
            List<string> onlineUserIDs = new List<string>();
            if (userIDs == null)
            {
                return onlineUserIDs;
            }

            foreach (string id in userIDs)
            {
                if (this.onlineUser.ContainsUserId(id))
                {
                    onlineUserIDs.Add(id);
                }
            }

            return onlineUserIDs;
        }

        #endregion

        #region IUserManager 成员


        /// <summary>
        /// 设置用户的P2PAddress。
        /// </summary>
        /// <param name="userID"></param>
        /// <param name="p2pAddress"></param>
        public void SetP2PAddress(string userID,  P2PAddress p2pAddress)
        {
            UserData userData = this.onlineUser.GetUserById(userID);
            if (userData == null)
            {
                return;
            }
            // Changes the shared UserData object in place, so callers already holding it from
            // GetUserData see the new value.
            userData.P2PAddress = p2pAddress;
            // Raised directly rather than through eventSafeTrigger, so an exception from a handler
            // propagates to the caller of SetP2PAddress.
            if (this.P2PAddressChanged != null)
            {
                this.P2PAddressChanged(userID, p2pAddress);
            }
        }

        /// <summary>
        /// 设置某个用户的Tag对象。
        /// </summary>
        /// <param name="userID"></param>
        /// <param name="tag"></param>
        public void SetUserTag(string userID, object tag)
        {
            UserData userData = this.onlineUser.GetUserById(userID);
            if (userData == null)
            {
                return;
            }
            // Like SetP2PAddress, this mutates the shared UserData in place, and an exception from
            // a UserTagChanged handler propagates to the caller.
            userData.Tag = tag;
            if (this.UserTagChanged != null)
            {
                this.UserTagChanged(userID, tag);
            }
        }
        #endregion

    }
}
