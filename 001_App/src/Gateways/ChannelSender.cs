namespace Gateways
{
    /// <summary>
    /// 向远端发送消息的通道.
    /// </summary>
    internal interface ChannelSender
    {
    }
}
