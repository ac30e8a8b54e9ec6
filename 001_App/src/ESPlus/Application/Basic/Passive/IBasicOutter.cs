using System.Collections.Generic;
using System.Net;

namespace ESPlus.Application.Basic.Passive
{
    /// <summary>
    /// 客户端的基本请求.
    /// </summary>
    public interface IBasicOutter
    {
        /// <summary>
        /// 到服务器往返一次的毫秒数.
        /// </summary>
        int Ping();

        /// <summary>
        /// 经服务器到另一用户往返一次的毫秒数.
        /// </summary>
        int PingByServer(string user);

        /// <summary>
        /// 经P2P通道到另一用户往返一次的毫秒数；没有P2P通道时抛出InvalidOperationException.
        /// </summary>
        int PingByP2PChannel(string user);

        IPEndPoint GetMyIPE();

        IPEndPoint GetUserIPE(string userName);

        List<string> GetAllOnlineUsers();

        bool IsUserOnline(string userName);

        /// <summary>
        /// 请服务器通知该用户其被踢出.
        /// </summary>
        void KickOut(string userID);
    }

    /// <summary>
    /// 基本事件的监听者.
    /// </summary>
    internal interface IEventListener
    {
    }
}
