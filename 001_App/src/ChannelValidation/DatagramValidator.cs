using System.Net;
using Messaging;
using h8ZgvTPeL9xgQ5swqkH;

namespace ChannelValidation
{
    /// <summary>
    /// First check on incoming datagrams: null, size limit, text format, then resolving the message
    /// format.
    /// </summary>
    class DatagramValidator : w99T7KttMSTID9P2uaF.MessageHandler
    {
        uiWLbfPJkAthG0ARuar.ContractDescriptor descriptor;
        int maxMessageSize = 1024;
        string appServerID = "";

        public DatagramValidator(uiWLbfPJkAthG0ARuar.ContractDescriptor helper, int _maxMessageSize, string appServerID)
        {
            this.descriptor = helper;
            this.maxMessageSize = _maxMessageSize;
            this.appServerID = appServerID;
        }

        #region ISigleSystemService 成员

        public AddressedMessage ValidateDatagram(IPEndPoint endPoint, byte[] data)
        {
                      // Null data yields null, not a status-bearing AddressedMessage, so callers
                      // must check for both.
                      if (data == null)
            {
                return null;
            }

            // Oversize data is rejected before decoding, so the limit also bounds decoding work.
            if (data.Length > this.maxMessageSize)
            {
                return new AddressedMessage(endPoint, MessageModel.ParseStatus.TLU0CQVI4);
            }
            string text = this.descriptor.wuOupFQUJ9(data, 0, data.Length);
                      if (!this.descriptor.tNEuvhMBsx(text))
            {
                return new AddressedMessage(endPoint, MessageModel.ParseStatus.gqhbC4EQc);
            }
            ai.MessageFormat format = this.descriptor.lWFu905Rc6(text);

            // A null format still returns an AddressedMessage carrying a failure status instead of
            // throwing.
            if (format == null)
            {
                return new AddressedMessage(endPoint, MessageModel.ParseStatus.gsat7UXl7);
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
