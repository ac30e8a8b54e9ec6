/*
 * Data contracts carried by the basic logon, address, user-list, online-status and kick-out
 * messages. Every class except LogonFullResponse has a parameterless constructor and one that sets
 * every property. ResLogonContract inherits the result and user data from LogonFullResponse and
 * adds three flags.
 */
using System.Collections.Generic;

namespace ESPlus.Application.Basic
{
    /// <summary>
    /// TransportConnection.Initialize starts the heartbeat and P2P only on Succeed; any other value
    /// leaves both undone.
    /// </summary>
    public enum LogonResult
    {
        Succeed,
        Failed,
        HadLoggedOn,
        VersionMismatched
    }

    /// <summary>
    /// Carries the password, a system token and the client's version string.
    /// </summary>
    internal class ReqLogonContract
    {
        public ReqLogonContract()
        {
        }

        public ReqLogonContract(string password, string systemToken, string authorizedUser)
        {
            this.Password = password;
            this.SystemToken = systemToken;
            this.AuthorizedUser = authorizedUser;
        }

        public string Password { get; set; }

        public string SystemToken { get; set; }

        /// <summary>
        /// 客户端的ClientContext.AuthorizedUserType，须与服务器的相同.
        /// </summary>
        public string AuthorizedUser { get; set; }
    }

    /// <summary>
    /// 登录的结果及服务器给出的用户数据.
    /// </summary>
    internal class LogonFullResponse
    {
        public LogonResult LogonResult { get; set; }

        public string UserData { get; set; }
    }

    /// <summary>
    /// Because it inherits LogonFullResponse, code that only needs the result and user data can
    /// treat this reply as that base type.
    /// </summary>
    internal class ResLogonContract : LogonFullResponse
    {
        public ResLogonContract()
        {
        }

        public ResLogonContract(LogonResult logonResult, string userData, bool logonNotifyEnabled, bool allowRelogon, bool allowUserQuery)
        {
            this.LogonResult = logonResult;
            this.UserData = userData;
            this.LogonNotifyEnabled = logonNotifyEnabled;
            this.AllowRelogon = allowRelogon;
            this.AllowUserQuery = allowUserQuery;
        }

        public bool LogonNotifyEnabled { get; set; }

        public bool AllowRelogon { get; set; }

        public bool AllowUserQuery { get; set; }
    }

    /// <summary>
    /// The IP is carried as a string together with its port.
    /// </summary>
    internal class UserIpeResContract
    {
        public UserIpeResContract()
        {
        }

        public UserIpeResContract(string ip, int port)
        {
            this.IP = ip;
            this.Port = port;
        }

        public string IP { get; set; }

        public int Port { get; set; }
    }

    internal class QueryIPEContract
    {
        public QueryIPEContract()
        {
        }

        public QueryIPEContract(string userID)
        {
            this.UserID = userID;
        }

        public string UserID { get; set; }
    }

    /// <summary>
    /// Names the user to be kicked out.
    /// </summary>
    internal class KickOutContract
    {
        public KickOutContract()
        {
        }

        public KickOutContract(string userBeKickedOut)
        {
            this.UserBeKickedOut = userBeKickedOut;
        }

        public string UserBeKickedOut { get; set; }
    }

    internal class ResUsersContract
    {
        public ResUsersContract()
        {
        }

        public ResUsersContract(List<string> userList)
        {
            this.UserList = userList;
        }

        /// <summary>
        /// Holds user IDs; it stays null when the parameterless constructor is used.
        /// </summary>
        public List<string> UserList { get; set; }
    }

    internal class QueryOnlineContract
    {
        public QueryOnlineContract()
        {
        }

        public QueryOnlineContract(string userID)
        {
            this.UserID = userID;
        }

        public string UserID { get; set; }
    }

    internal class ResOnlineContract
    {
        public ResOnlineContract()
        {
        }

        public ResOnlineContract(bool online)
        {
            this.Online = online;
        }

        /// <summary>
        /// Defaults to false when the parameterless constructor is used.
        /// </summary>
        public bool Online { get; set; }
    }
}
