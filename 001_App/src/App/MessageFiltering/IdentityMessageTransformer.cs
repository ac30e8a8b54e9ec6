/*
 * Passes every message through unchanged in both directions, returning the same instance, so it
 * can fill an IMessageTransformer slot while altering nothing.
 */
namespace App.MessageFiltering
{
    /// <summary>
    /// 不作变换的消息变换器.
    /// </summary>
    internal sealed class IdentityMessageTransformer : IMessageTransformer
    {
        public Protocol.Message TransformOutbound(Protocol.Message message)
        {
            return message;
        }

        public Protocol.Message TransformInbound(Protocol.Message message)
        {
            return message;
        }
    }
}
