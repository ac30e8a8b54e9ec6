/*
 * Pairs a datagram's source address with either its parsed message or a parse status. The status
 * constructor leaves Message null. The message constructor leaves Status at its default, the first
 * member Invalid, which the enum documents as meaning no error yet.
 */
using System.Net;
using Protocol;

namespace Messaging
{
    /// <summary>
    /// 来自某地址的数据报的解析结果：消息，或解析失败的原因.
    /// </summary>
    internal class AddressedMessage
    {
        public AddressedMessage(IPEndPoint address, MessageModel.ParseStatus status)
        {
            this.Address = address;
            this.Status = status;
        }

        public AddressedMessage(IPEndPoint address, Message message)
        {
            this.Address = address;
            this.Message = message;
        }

        public IPEndPoint Address { get; private set; }

        public MessageModel.ParseStatus Status { get; private set; }

        public Message Message { get; private set; }
    }

    /// <summary>
    /// 把收到的数据报解析为消息.
    /// </summary>
    internal interface MessageHandler
    {
        AddressedMessage ValidateDatagram(IPEndPoint endPoint, byte[] data);
    }
}
