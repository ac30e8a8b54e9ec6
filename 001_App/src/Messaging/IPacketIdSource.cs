/*
 * Filters inbound and outbound messages separately; a null return drops the message, and any other
 * return is passed on.
 */
using Protocol;

namespace Messaging
{
    /// <summary>
    /// 消息管道：变换或拦截收到与发出的消息，拦截时返回null.
    /// </summary>
    internal interface IPacketIdSource
    {
        Message FilterOutbound(Message sourceMessage);

        Message FilterInbound(Message sourceMessage);
    }
}
