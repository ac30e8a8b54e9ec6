/*
 * Declares how the server sends to a client: to a connection endpoint, or to a user ID, either
 * passed in or taken from the header's DestUserID.
 */
using System.Net;
using Protocol;

namespace ESFramework.Server
{
    /// <summary>
    /// 服务器向用户发消息：按连接地址，或按用户ID（未指定时为消息头的DestUserID）.
    /// </summary>
    internal interface IP2PNetwork
    {
        /// <summary>
        /// Only this overload targets a connection endpoint rather than a user.
        /// </summary>
        void PostMessage(Message msg, IPEndPoint address, ActionTypeOnChannelIsBusy action);

        void PostMessage(Message msg, ActionTypeOnChannelIsBusy action);

        void PostMessage(Message msg, string destUserID, ActionTypeOnChannelIsBusy action);

        void SendMessage(Message msg, string destUserID, ActionTypeOnChannelIsBusy action);

        void SendMessage(Message msg, ActionTypeOnChannelIsBusy action);
    }
}
