/*
 * Pipe that returns every inbound and outbound message as the same instance, so nothing is changed
 * or dropped.
 */
using Protocol;

namespace Messaging
{
    /// <summary>
    /// 原样放行所有消息.
    /// </summary>
    internal sealed class PassThroughMessagePipe : IPacketIdSource
    {
        public Message FilterOutbound(Message sourceMessage)
        {
            return sourceMessage;
        }

        public Message FilterInbound(Message sourceMessage)
        {
            return sourceMessage;
        }
    }
}
