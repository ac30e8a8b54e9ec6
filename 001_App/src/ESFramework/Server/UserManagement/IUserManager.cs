/*
 * Splits user lookup into two parts. IUserManager covers users on this server: their addresses,
 * the online list, P2P addresses, the relogon policy and the push-out event. IPlatformUserManager
 * answers for any user on the platform. RelogonMode lists three ways to handle a duplicate logon.
 */
using System.Collections.Generic;
using System.Net;
using ESBasic;

namespace ESFramework.Server.UserManagement
{
    /// <summary>
    /// 管理本服务器上的在线用户.
    /// </summary>
    internal interface IUserManager
    {
        event CbGeneric<UserData> SomeOneBeingPushedOut;

        RelogonMode RelogonMode { get; }

        /// <summary>
        /// This is the endpoint of the user's connection; ServerEngine treats null as not connected
        /// and drops the message.
        /// </summary>
        IPEndPoint GetUserAddress(string userID);

        List<string> GetOnlineUserList();

        void SetP2PAddress(string userID, P2PAddress p2pAddress);
    }

    /// <summary>
    /// 查询整个平台上的在线用户.
    /// </summary>
    internal interface IPlatformUserManager
    {
        UserData GetUserData(string userID);

        bool IsUserOnLine(string userID);
    }

    /// <summary>
    /// 用户重复登录时的行为.
    /// </summary>
    internal enum RelogonMode
    {
        /// <summary>
        /// 忽略并关闭新的连接.
        /// </summary>
        IgnoreNew,

        /// <summary>
        /// 顶掉原先的登录.
        /// </summary>
        ReplaceOld,

        /// <summary>
        /// 拒绝新的登录.
        /// </summary>
        Refused
    }
}
