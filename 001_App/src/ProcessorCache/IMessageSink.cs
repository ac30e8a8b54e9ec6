/*
 * Looks up the handler for a message type; PassiveProcessor passes the header's MessageType.
 */
using MessageDispatch;

namespace ProcessorCache
{
    /// <summary>
    /// 为消息类型选出处理器.
    /// </summary>
    internal interface IMessageSink
    {
        IMessageHandler GetProcessor(int actionID);
    }
}
