/*
 * A message made of a header, an optional body slice and the endpoint it came from. The header's
 * MessageBodyLength sets both the body's extent and what is serialized: ToStream writes the header
 * and then that many body bytes into one array of HeaderLength plus MessageBodyLength.
 */
using System;
using ESBasic;
using Protocol;
using Envelopes;

namespace Messages
{
    [Serializable]
    internal class ContractPacket : Message
    {
        private System.Net.IPEndPoint sourceAddress;
        private IMessage msgHeader;
        private DataBuffer body;

        public ContractPacket(IMessage msgHeader, byte[] _body, int bodyOffset, System.Net.IPEndPoint source)
        {
            this.msgHeader = msgHeader;
            this.sourceAddress = source;
            if (_body != null)
            {
                // The body is a view into the given array starting at bodyOffset, with its length
                // taken from the header. A null array leaves the body null.
                body = new DataBuffer(_body, bodyOffset, msgHeader.MessageBodyLength);
            }
        }

        public ContractPacket(IMessage msgHeader, DataBuffer _body, System.Net.IPEndPoint source)
        {
            this.msgHeader = msgHeader;
            this.body = _body;
            this.sourceAddress = source;
            // A header that declares zero length discards whatever body was passed in.
            if (this.msgHeader.MessageBodyLength == 0)
                this.body = null;
        }

        public System.Net.IPEndPoint SourceAddress
        {
            get { return sourceAddress; }
        }
        #region Message Members

        public ResponseContext Header
        {
            get { return msgHeader; }
        }

        public IMessage GetMessageHeader()
        {
            return msgHeader;
        }

        public void SetMessageHeader(IMessage header)
        {
            this.msgHeader = header;
        }

        public DataBuffer GetBody()
        {
            return body;
        }

        public void SetBody(DataBuffer _body)
        {
            this.body = _body;
        }

        public int GetTotalLength()
        {
            return msgHeader.HeaderLength + msgHeader.MessageBodyLength;
        }

        public byte[] ToStream()
        {
            byte[] stream = new byte[msgHeader.HeaderLength + msgHeader.MessageBodyLength];
            msgHeader.ToStream(stream, 0);
            if (msgHeader.MessageBodyLength > 0)
            {
                // Body bytes are copied only when the header declares a body; a zero-length
                // message is just the header bytes.
                Buffer.BlockCopy(body.Data, body.Offset, stream, msgHeader.HeaderLength, msgHeader.MessageBodyLength);
            }
            return stream;
        }

        public object CloneMessage()
        {
            // A shallow copy: the clone shares the same header object, body buffer and endpoint
            // with the original.
            return this.MemberwiseClone();
        }

        public override string ToString()
        {
            return string.Format(TextCodec.DecodeBase64Unicode("TQBlAHMAcwBhAGcAZQBUAHkAcABlADoAewAwAH0ALABVAHMAZQByAEkARAA6AHsAMQB9ACwARABlAHMAdABVAHMAZQByAEkARAA6AHsAMgB9AA=="), msgHeader.MessageType, msgHeader.UserID, msgHeader.DestUserID);
        }

        #endregion
    }
}
