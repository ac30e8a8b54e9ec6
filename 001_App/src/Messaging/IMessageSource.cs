/*
 * One step of message handling: a message goes in, and a reply or null comes out.
 */
using Protocol;

namespace Messaging
{
    /// <summary>
    /// 处理一条消息，返回应答消息或null.
    /// </summary>
    internal interface IMessageSource
    {
        Message Process(Message message);
    }
}
