namespace App.MessageFiltering
{
    /// <summary>
    /// 消息变换器，变换发出与收到的消息.
    /// </summary>
    internal interface IMessageTransformer
    {
        Protocol2.Message TransformOutbound(Protocol2.Message message);

        Protocol2.Message TransformInbound(Protocol2.Message message);
    }
}
