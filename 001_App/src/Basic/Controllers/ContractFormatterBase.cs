/*
 * Builds outgoing messages for a concrete serializer: derived classes supply the real Serialize
 * and DeserializeBody, and this base class fills in the defaults. The shorter Serialize overloads
 * each take a fresh ID from a per-instance counter. Where no receiver is given, they use a fixed
 * destination string decoded by TextCodec. The ResponseContext overload reuses the header's ID
 * instead, so a reply matches its request. CloneEnvelope turns a request header into a reply
 * header before that overload is called.
 */
using System.Threading;

using App.Contracts;
using Envelopes;
using Protocol;
using Serialization.Bodies;

namespace Basic.Controllers
{
    /// <summary>
    /// 消息的序列化基类,负责生成消息ID与应答头.
    /// </summary>
    internal abstract class ContractFormatterBase : IContractSerializer, FileMessageHelper
    {
        /// <summary>
        /// Holds the last ID handed out. It starts at 0, so the first ID is 1, and only
        /// NextMessageID changes it, atomically through Interlocked.
        /// </summary>
        private int messageID = 0;

        protected ContractFormatterBase()
        {
        }

        public abstract ContractFormatKind ContractFormatStyle
        {
            get;
        }

        public abstract Message Serialize<TBody>(string userID, int messageType, TBody body, string destUserID, int messageID) where TBody : class;

        public abstract TBody DeserializeBody<TBody>(Message message) where TBody : class, new();

        private int NextMessageID()
        {
            // Resets the counter to 0 once it holds int.MaxValue, so the next increment yields 1
            // instead of wrapping to int.MinValue; e.g. with the counter at int.MaxValue this call
            // returns 1.
            Interlocked.CompareExchange(ref this.messageID, 0, int.MaxValue);
            return Interlocked.Increment(ref this.messageID);
        }

        public Message Serialize(string userID, int messageType)
        {
            return this.Serialize<IRequestMarker>(userID, messageType, null, TextCodec.DecodeBase64Unicode("XwAwAA=="), this.NextMessageID());
        }

        public Message Serialize<TBody>(string userID, int messageType, TBody body) where TBody : class
        {
            return this.Serialize<TBody>(userID, messageType, body, TextCodec.DecodeBase64Unicode("XwAwAA=="), this.NextMessageID());
        }

        public Message Serialize<TBody>(string userID, int messageType, TBody body, string destUserID) where TBody : class
        {
            return this.Serialize<TBody>(userID, messageType, body, destUserID, this.NextMessageID());
        }

        public Message Serialize<TBody>(ResponseContext header, TBody body) where TBody : class
        {
            // Reuses header.MessageID rather than drawing a new one, so the reply carries the
            // request's ID.
            return this.Serialize<TBody>(header.UserID, header.MessageType, body, header.DestUserID, header.MessageID);
        }

        /// <summary>
        /// 复制消息头并交换发送者与接收者.
        /// </summary>
        public ResponseContext CloneEnvelope(ResponseContext header)
        {
            ResponseContext cloned = (ResponseContext)header.Clone();
            // Swapping UserID and DestUserID addresses the reply back to whoever sent the request.
            cloned.UserID = header.DestUserID;
            cloned.DestUserID = header.UserID;
            return cloned;
        }
    }
}
