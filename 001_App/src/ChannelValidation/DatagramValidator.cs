/*
 * Turns a raw datagram from a remote endpoint into an AddressedMessage. It checks size, then
 * contract format, then deserialization, and stops at the first failure with a matching parse
 * status. Only data that passes all three becomes a ParsedMessage that carries the decoded text.
 */
using System.Net;
using App.Networking;
using App.P2P.Messages;
using Envelopes;
using Messaging;

namespace ChannelValidation
{
    class DatagramValidator : MessageHandler
    {
        ContractDescriptor descriptor;
        int maxMessageSize = 1024;
        string appServerID = "";

        public DatagramValidator(ContractDescriptor descriptor, int maxMessageSize, string appServerID)
        {
            this.descriptor = descriptor;
            this.maxMessageSize = maxMessageSize;
            this.appServerID = appServerID;
        }

        #region ISigleSystemService 成员

        /// <summary>
        /// Returns null only for null data. Every other outcome, rejection included, is an
        /// AddressedMessage bound to the sender's endpoint.
        /// </summary>
        public AddressedMessage ValidateDatagram(IPEndPoint endPoint, byte[] data)
        {
                      if (data == null)
            {
                return null;
            }

            // This runs before decoding, so oversized input is never turned into text. A length
            // equal to the limit is accepted.
            if (data.Length > this.maxMessageSize)
            {
                return new AddressedMessage(endPoint, MessageModel.ParseStatus.MessageTooLong);
            }
            string text = this.descriptor.GetString(data, 0, data.Length);
                      if (!this.descriptor.Check(text))
            {
                return new AddressedMessage(endPoint, MessageModel.ParseStatus.WrongContractFormat);
            }
            MessageFormat format = this.descriptor.DeserializeMessage(text);

            if (format == null)
            {
                return new AddressedMessage(endPoint, MessageModel.ParseStatus.WrongMessage);
            }
            else
            {
                ParsedMessage parsed = new ParsedMessage(format, text, endPoint);
                return new AddressedMessage(endPoint, parsed);
            }

            
        }

        #endregion
    }
}
