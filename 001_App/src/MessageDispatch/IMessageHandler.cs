/*
 * Handlers say which message types they accept and turn a message into a reply or null.
 */
using Protocol;

namespace MessageDispatch
{
    /// <summary>
    /// 处理某些类型的消息，返回应答消息或null.
    /// </summary>
    internal interface IMessageHandler
    {
        bool CanProcess(int messageType);

        Message ProcessMessage(Message msg);
    }
}
