namespace App.MessageFiltering
{
    /// <summary>
    /// 不作变换的消息变换器.
    /// </summary>
    internal sealed class IdentityMessageTransformer : IMessageTransformer
    {
        public Protocol2.Message TransformOutbound(Protocol2.Message message)
        {
            return message;
        }

        public Protocol2.Message TransformInbound(Protocol2.Message message)
        {
            return message;
        }
    }
}
