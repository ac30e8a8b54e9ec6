/*
 * Encodes each message as one text line made of type, ID, sender, receiver and a Base64 body
 * joined by tabs and ended by a newline, and parses such lines back into headers and bodies. The
 * same object also converts text to bytes with the shared UTF-8 converter, which lets a stream
 * reader cut lines out of received bytes. Check, DeserializeMessage and DeserializeBody all split
 * the line the same way, removing the end token first.
 */
using System;
using App.Encoding;
using App.P2P.Messages;
using Basic.Controllers;
using Envelopes;
using ESPlus.Serialization;
using Messaging;
using Protocol;
using Serialization.Bodies;

namespace App.Networking
{
    /// <summary>
    /// 文本契约：一行为一个消息——消息类型、消息ID、发送者、接收者、消息体（CompactPropertySerializer的字节的Base64）
    /// 以制表符分隔，以EndToken结束。消息为ParsedMessage，其头为MessageInfo.
    /// </summary>
    internal class ContractDescriptor : ContractFormatterBase, ContractFormatter
    {
        private const char Separator = '\t';

        public string EndToken
        {
            get { return "\n"; }
        }

        public override ContractFormatKind ContractFormatStyle
        {
            get { return ContractFormatKind.NonFormat; }
        }

        public override Message Serialize<TBody>(string userID, int messageType, TBody body, string destUserID, int messageID)
        {
            // Base64 keeps the body free of tabs and newlines, so it cannot break the split; a
            // null body becomes an empty fifth field, which DeserializeBody turns back into null.
            string bodyText = body == null ? "" : Convert.ToBase64String(CompactPropertySerializer.Default.Serialize<TBody>(body));
            // Example: type 5, ID 7, sender a, receiver b and no body give the fields 5, 7, a, b
            // and an empty one joined by tabs, followed by a newline.
            string contract = string.Join(Separator.ToString(), messageType, messageID, userID, destUserID, bodyText) + this.EndToken;
            return new ParsedMessage(new MessageInfo(userID, messageType, destUserID, messageID), contract, null);
        }

        public override TBody DeserializeBody<TBody>(Message message)
        {
            // Requires a ParsedMessage, otherwise the cast throws; the body is always the fifth
            // field.
            string body = this.GetFields(((ParsedMessage)message).GetText())[4];
            return body.Length == 0 ? null : CompactPropertySerializer.Default.Deserialize<TBody>(Convert.FromBase64String(body), 0);
        }

        /// <summary>
        /// 契约是否以EndToken结束且有五个字段.
        /// </summary>
        public bool Check(string contract)
        {
            // EndsWith is tested first, so GetFields, which cuts off the last EndToken.Length
            // characters unconditionally, only ever sees a terminated line; a tab inside a user ID
            // adds a field and fails the count.
            return contract.EndsWith(this.EndToken) && this.GetFields(contract).Length == 5;
        }

        /// <summary>
        /// 读出契约的消息头；消息类型或ID不是整数时返回null.
        /// </summary>
        public MessageFormat DeserializeMessage(string contract)
        {
            // Expects a contract that has already passed Check; only the two numeric fields are
            // validated, and sender and receiver are taken as they stand.
            string[] fields = this.GetFields(contract);
            int messageType;
            int messageID;
            if (!int.TryParse(fields[0], out messageType) || !int.TryParse(fields[1], out messageID))
            {
                return null;
            }
            return new MessageInfo(fields[2], messageType, fields[3], messageID);
        }

        private string[] GetFields(string contract)
        {
            // Needs a string at least as long as the end token; a shorter one makes Substring
            // throw.
            return contract.Substring(0, contract.Length - this.EndToken.Length).Split(Separator);
        }

        public byte[] GetBytes(string text)
        {
            return UTF8Encoder.GetInstance().GetBytes(text);
        }

        public string GetString(byte[] buffer, int offset, int count)
        {
            return UTF8Encoder.GetInstance().GetString(buffer, offset, count);
        }
    }
}
