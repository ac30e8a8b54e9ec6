/*
 * Declares a hook that may rewrite each message once on the way out and once on the way in,
 * returning the message to use in its place.
 */
namespace App.MessageFiltering
{
    /// <summary>
    /// 消息变换器，变换发出与收到的消息.
    /// </summary>
    internal interface IMessageTransformer
    {
        Protocol.Message TransformOutbound(Protocol.Message message);

        Protocol.Message TransformInbound(Protocol.Message message);
    }
}
