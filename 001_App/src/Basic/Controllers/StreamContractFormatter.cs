/*
 * Encodes messages in binary: the body is serialized with CompactPropertySerializer and paired
 * with a MessageHeader holding sender, type, body length, receiver and ID in a ContractPacket, and
 * decoding reads the packet's body back. It is the Stream counterpart of the tab-separated text
 * contract.
 */
using ESBasic;
using ESPlus.Serialization;
using MessageHeaders;
using Messages;
using Protocol;
using Serialization.Bodies;

namespace Basic.Controllers
{
    /// <summary>
    /// 二进制契约：消息头为MessageHeader，消息体由CompactPropertySerializer序列化，消息为ContractPacket.
    /// </summary>
    internal sealed class StreamContractFormatter : ContractFormatterBase
    {
        public override ContractFormatKind ContractFormatStyle
        {
            get { return ContractFormatKind.Stream; }
        }

        public override Message Serialize<TBody>(string userID, int messageType, TBody body, string destUserID, int messageID)
        {
            // A null body becomes zero bytes, and DeserializeBody maps zero bytes back to null, so
            // null survives the round trip.
            byte[] bodyBytes = body == null ? new byte[0] : CompactPropertySerializer.Default.Serialize<TBody>(body);
            MessageHeader header = new MessageHeader(userID, messageType, bodyBytes.Length, destUserID, messageID);
            return new ContractPacket(header, new DataBuffer(bodyBytes, 0, bodyBytes.Length), null);
        }

        public override TBody DeserializeBody<TBody>(Message message)
        {
            // Requires a ContractPacket; any other message type throws on the cast.
            DataBuffer body = ((ContractPacket)message).GetBody();
            if (body == null || body.Length == 0)
            {
                return null;
            }
            return CompactPropertySerializer.Default.Deserialize<TBody>(body.Data, body.Offset);
        }
    }
}
