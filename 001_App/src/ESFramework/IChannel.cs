/*
 * Describes a client message channel that sends through the server or a P2P channel and turns
 * replies into blocking results or callbacks through its ResponseManager.
 */
using Callbacks;
using ESFramework.Passive;
using Protocol;

namespace ESFramework
{
    /// <summary>
    /// 客户端的消息通道：经服务器或P2P通道发送消息，并等待或回调应答.
    /// </summary>
    internal interface IChannel
    {
        bool? Connected { get; }

        ResponseManager ResponseManager { get; }

        /// <summary>
        /// 有到接收者的P2P通道时经P2P通道发送，否则经服务器.
        /// </summary>
        bool Send(Message msg, bool post, ActionTypeOnChannelIsBusy action);

        /// <summary>
        /// 经服务器发送.
        /// </summary>
        bool SendMessage(Message msg, bool post, ActionTypeOnChannelIsBusy action);

        /// <summary>
        /// Sends only to destUserID's P2P channel; noChannelAction governs the case where no such
        /// channel exists.
        /// </summary>
        bool SendByP2PChannel(Message msg, ActionTypeOnNoP2PChannel noChannelAction, bool post, string destUserID, ActionTypeOnChannelIsBusy action);

        /// <summary>
        /// Lets a caller learn which path Send would take for a given user.
        /// </summary>
        bool IsP2PChannelExist(string userID);

        /// <summary>
        /// 发出请求，阻塞至收到类型为replyType、MessageID与请求相同的应答.
        /// </summary>
        Message QueryBlocking(Message request, int replyType);

        /// <summary>
        /// 发出请求，收到应答或超时后调用callback.
        /// </summary>
        void Query(Message request, int replyType, ResponseHandler callback, object state);

        /// <summary>
        /// 经服务器发出请求而不等待；callback不为null时，收到与请求同类型的应答后调用它.
        /// </summary>
        void PostReq(Message request, ResponseHandler callback);
    }
}
