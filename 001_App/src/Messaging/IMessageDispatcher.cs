/*
 * A message source that also exposes the pipe messages pass through before handling.
 */
namespace Messaging
{
    /// <summary>
    /// 让消息先经过消息管道再交给处理器.
    /// </summary>
    internal interface IMessageDispatcher : IMessageSource
    {
        IPacketIdSource MessagePipe { get; }
    }
}
