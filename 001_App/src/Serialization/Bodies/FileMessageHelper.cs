/*
 * Builds messages from a sender ID and a message type, optionally with a body, a destination user
 * ID and a message ID, or from an existing header plus a body. Reads a body back as a reference
 * type that has a parameterless constructor, and copies a header.
 */
using Envelopes;
using Protocol;

namespace Serialization.Bodies
{
    /// <summary>
    /// 构造消息、解析消息体与生成应答头.
    /// </summary>
    internal interface FileMessageHelper
    {
        Message Serialize<TBody>(string userID, int messageType, TBody body, string destUserID, int messageID) where TBody : class;

        TBody DeserializeBody<TBody>(Message message) where TBody : class, new();

        Message Serialize(string userID, int messageType);

        Message Serialize<TBody>(string userID, int messageType, TBody body) where TBody : class;

        Message Serialize<TBody>(string userID, int messageType, TBody body, string destUserID) where TBody : class;

        Message Serialize<TBody>(ResponseContext header, TBody body) where TBody : class;

        ResponseContext CloneEnvelope(ResponseContext header);
    }
}
