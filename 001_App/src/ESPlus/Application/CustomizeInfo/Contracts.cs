/*
 * Shared types for custom information. They cover the channel choice for sending and the callback
 * signature for asynchronous queries, with the state that carries it. They also include the
 * exception for a failed remote handler and the body that pairs an application-defined type with
 * raw bytes.
 */
using System;

namespace ESPlus.Application.CustomizeInfo
{
    /// <summary>
    /// 自定义信息的发送通道.
    /// </summary>
    public enum ChannelMode
    {
        /// <summary>
        /// 有P2P通道时经P2P通道，否则经服务器.
        /// </summary>
        P2PChannelFirst,

        TransferByServer,

        ByP2PChannel
    }

    /// <summary>
    /// 查询的结果：error为null时content为应答内容.
    /// </summary>
    public delegate void CallbackHandler(Exception error, byte[] content, object tag);

    /// <summary>
    /// 对方处理查询时出错.
    /// </summary>
    public class HandingException : Exception
    {
        public HandingException(string msg) : base(msg)
        {
        }
    }

    internal class CallbackState
    {
        /// <summary>
        /// Keeps a query callback together with the caller's tag, so both are available when the
        /// answer comes back.
        /// </summary>
        public CallbackState(CallbackHandler handler, object tag)
        {
            this.Handler = handler;
            this.Tag = tag;
        }

        public CallbackHandler Handler { get; private set; }

        public object Tag { get; private set; }
    }

    internal class BinaryInformationContract
    {
        /// <summary>
        /// Parameterless constructor for deserialization; the properties are filled through their
        /// setters.
        /// </summary>
        public BinaryInformationContract()
        {
        }

        public BinaryInformationContract(int informationType, byte[] content)
        {
            this.InformationType = informationType;
            this.Content = content;
        }

        public int InformationType { get; set; }

        public byte[] Content { get; set; }
    }
}
