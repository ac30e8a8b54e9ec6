/*
 * Sending side of custom information. It offers sends that choose the channel and what to do when
 * it is busy, relaying through the server, and a send that waits for acknowledgement. It also
 * offers blob sends given a fragment size, and queries answered either by blocking or through a
 * CallbackHandler.
 */
using ESFramework;
using ESFramework.Passive;

namespace ESPlus.Application.CustomizeInfo.Passive
{
    /// <summary>
    /// 发送自定义信息：informationType与内容由应用自定.
    /// </summary>
    public interface ICustomizeOutter
    {
        bool Send(string receiver, int informationType, byte[] info, bool post, ActionTypeOnChannelIsBusy action);

        /// <summary>
        /// mode chooses between the P2P channel and the server, as described on ChannelMode.
        /// </summary>
        bool Send(string receiver, int informationType, byte[] info, bool post, ActionTypeOnChannelIsBusy action, ChannelMode mode);

        bool SendByP2PChannel(string receiver, int informationType, byte[] info, ActionTypeOnNoP2PChannel noChannelAction, bool post, ActionTypeOnChannelIsBusy action);

        void TransferByServer(string receiver, int informationType, byte[] info);

        /// <summary>
        /// 阻塞至接收者确认收到.
        /// </summary>
        void SendCertainly(string receiver, int informationType, byte[] info);

        void SendBlob(string receiver, int informationType, byte[] blob, int fragmentSize);

        void SendBlob(string receiver, int informationType, byte[] blob, int fragmentSize, ChannelMode mode);

        /// <summary>
        /// 阻塞至收到接收者的应答；接收者处理出错时抛出HandingException.
        /// </summary>
        byte[] Query(string receiver, int informationType, byte[] info);

        /// <summary>
        /// Asynchronous form: the handler receives either an error or the answer bytes, together
        /// with the caller's tag.
        /// </summary>
        void Query(string receiver, int informationType, byte[] info, CallbackHandler handler, object tag);

        void Send(int informationType, byte[] info);

        void Send(string receiver, int informationType, byte[] info);

        byte[] Query(int informationType, byte[] info);
    }
}
