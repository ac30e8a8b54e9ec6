/*
 * Defines a fixed-size binary message header and its byte layout. The layout is a start-token
 * byte, a client-type byte, a 2-byte message type, a 4-byte message ID and a 4-byte body length.
 * Two ID slots follow, each a length byte and then maxIdLength bytes of UTF-8. ToStream writes
 * this layout into a HeaderSize buffer, and FromStream reads it back, returning null on any
 * failure. ConfigureFieldLength changes the shared static sizes, so both ends must apply the same
 * setting before any header is written or parsed.
 */
using System;
using System.Text;
using Envelopes;
using ESFramework;
using App.Encoding;

namespace MessageHeaders
{
    [Serializable]
    class MessageHeader : IMessage, ICloneable, ResponseContext
    {
        #region 私有变量

        static int maxIdLength = 11;

        /// <summary>
        /// The default of 36 is 12 fixed bytes plus two ID slots of 1 + 11 bytes. It and
        /// maxIdLength are static, so every instance shares them.
        /// </summary>
        internal static int HeaderSize = 36;

        internal static readonly byte DefaultStartToken = 0xFF;

        byte startToken = DefaultStartToken;
        byte clientType = 0;
        string userID = "";
        string destUserID = "";
        ushort messageType = 0;
        int messageID = 0;
        int bodyLength = 0;

        public static void ConfigureFieldLength(byte maxLength)
        {
            if (maxLength < 1)
            {
                throw new Exception(TextCodec.DecodeBase64Unicode("bQBhAHgATABlAG4AIABtAHUAcwB0ACAAYgBlACAAZwByAGUAYQB0AGUAcgAgAHQAaABhAG4AIAAwACAAIQA="));
                
            }

            // Example: maxLength 10 gives size 34, which rounds up to 36, so maxIdLength becomes
            // (36-14)/2 = 11. The padding from rounding goes to the ID slots.
            int size = maxLength * 2 + 12 + 2;
            int alignedSize = (size / 4) * 4;
                      if (size % 4 > 0)
            {
                alignedSize += 4;
            }
            // maxLength is a byte, so the largest result is HeaderSize 524 and maxIdLength 255,
            // and an ID length always fits its single length byte.
            HeaderSize = alignedSize;
            maxIdLength = ((alignedSize - 12 - 2)/2);
            
        }


        #endregion

        #region IMessageHeader 成员

        public byte StartToken
        {
            get { return this.startToken; }
            set { this.startToken = value; }
        }

        public ClientType ClientType
        {
            // Stored as one byte, so only the low 8 bits of the enum value survive serialization.
            get { return (ClientType)this.clientType; }
            set { this.clientType = (byte)value; }
        }

        public MessageHeader()
        {

        }

        /// <summary>
        /// The constructor always sets ClientType to DotNET, and it sets the message type through
        /// the property, so the ushort truncation applies.
        /// </summary>
        public MessageHeader(string _userID, int _messageType, int _bodyLen, string _destID, int _messageID)
        {
            this.MessageType = _messageType;
            this.MessageBodyLength = _bodyLen;

            this.UserID = _userID;
            this.DestUserID = _destID;

            this.messageID = _messageID;

            this.ClientType = ESFramework.ClientType.DotNET;
        }

        public string UserID
        {
            get { return this.userID; }
            set { this.userID = value; }
        }
        public string DestUserID
        {
            get { return this.destUserID; }
            set { this.destUserID = value; }
        }
        public int MessageType
        {
            get { return this.messageType; }
            // In the default unchecked context the cast wraps: for example, 65536 is stored as 0.
            set { this.messageType = (ushort)value; }
        }

        public int MessageID
        {
            get { return this.messageID; }
            set { this.messageID = value; }
        }

        /// <summary>
        /// Clone goes through the full constructor, so the copy gets ClientType DotNET and the
        /// default start token, not this header's values.
        /// </summary>
        public object Clone()
        {
            return new MessageHeader(this.userID, this.messageType, this.bodyLength,
                                this.destUserID, this.messageID);
        }

        #endregion

        #region ICommunicationMessage 成员


        public int MessageBodyLength
        {
            get { return this.bodyLength; }
            set { this.bodyLength = value; }
        }

        public int HeaderLength
        {
            get { return HeaderSize; }
        }

        /// <summary>
        /// Any exception, such as a buffer too short for the header, is swallowed and yields null,
        /// so callers must check for null.
        /// </summary>
        public static MessageHeader FromStream(byte[] buffer, int offset)
        {
            try
            {
                               MessageHeader header = new MessageHeader();

                int position = offset;

                
                header.startToken = buffer[position];
                position++;

                header.clientType = buffer[position];
                position++;

                // BitConverter uses the machine's byte order, the same as ToStream, so both ends
                // need the same endianness.
                header.messageType = BitConverter.ToUInt16(buffer, position);
                position += 2;
                header.messageID = BitConverter.ToInt32(buffer, position);
                position += 4;

                header.bodyLength = BitConverter.ToInt32(buffer, position);
                position += 4;

                // The length byte gives how many slot bytes hold the ID. Position still advances
                // by the full maxIdLength, so the next field starts at a fixed offset.
                byte userIDLen = buffer[position];
                position++;
                header.userID = UTF8Encoder.GetInstance().GetString(buffer, position, userIDLen);
                position += maxIdLength;

                byte destUserIDLen = buffer[position];
                position++;
                header.destUserID = UTF8Encoder.GetInstance().GetString(buffer, position, destUserIDLen);
                position += maxIdLength;

                return header;
            }
            catch
            {
                return null;

            }
        }


         public byte[] ToStream()
        {
            // The new buffer starts zeroed, so unused ID-slot bytes are written as 0.
            byte[] buffer = new byte[this.HeaderLength];
                           int offset = 0;
            buffer[offset] = this.startToken;
            offset++;

            buffer[offset] = this.clientType;
            offset++;

            byte[] typeBytes = BitConverter.GetBytes(this.messageType);
                           int index = 0;
            for (; index < typeBytes.Length; index++)
            {
                buffer[offset + index] = typeBytes[index];
            }
            offset += 2;

            byte[] idBytes = BitConverter.GetBytes(this.messageID);
            index = 0;
            for (; index < idBytes.Length; index++)
            {
                buffer[offset + index] = idBytes[index];
            }
            offset += 4;


            byte[] lengthBytes = BitConverter.GetBytes(this.bodyLength);
                           index = 0;
            for (; index < lengthBytes.Length; index++)
            {
                buffer[offset + index] = lengthBytes[index];
            }
            offset += 4;


            #region 处理UserID


            byte[] userIDBytes = UTF8Encoder.GetInstance().GetBytes(this.userID);
            // The limit applies to encoded UTF-8 bytes, not characters, so a multi-byte character
            // counts several times.
            if (userIDBytes.Length > maxIdLength)
            {
                throw new Exception(string.Format(TextCodec.DecodeBase64Unicode("TABlAG4AZwB0AGgAIABvAGYAIABVAHMAZQByAEkARAAgAFsAewAwAH0AXQAgAGUAeABjAGUAZQBkACAAbABpAG0AaQB0AGUAZAAgACEA"), this.userID));
            }

            // The cast loses nothing because the check above keeps the length at or below
            // maxIdLength, which is at most 255.
            buffer[offset] = (byte)userIDBytes.Length;
            offset++;

            index = 0;
            for (; index < userIDBytes.Length; index++)
            {
                buffer[offset + index] = userIDBytes[index];
            }
            offset += maxIdLength;

            #endregion

            #region 处理DestUserID
            byte[] destUserIDBytes = UTF8Encoder.GetInstance().GetBytes(this.destUserID);
            if (destUserIDBytes.Length > maxIdLength)
            {
                throw new Exception(string.Format(TextCodec.DecodeBase64Unicode("TABlAG4AZwB0AGgAIABvAGYAIABEAGUAcwB0AFUAcwBlAHIASQBEACAAWwB7ADAAfQBdACAAZQB4AGMAZQBlAGQAIABsAGkAbQBpAHQAZQBkACAAIQA="), this.destUserID));
            }

            buffer[offset] = (byte)destUserIDBytes.Length;
            offset++;


            index = 0;
            for (; index < destUserIDBytes.Length; index++)
            {
                buffer[offset + index] = destUserIDBytes[index];
            }
            offset += maxIdLength;

            #endregion

            return buffer;
        }

        /// <summary>
        /// Serializes into a new array and copies it, so the target needs HeaderLength free bytes
        /// from offset.
        /// </summary>
        public void ToStream(byte[] buffer, int offset)
        {
           byte[] stream = ToStream();
            System.Buffer.BlockCopy(stream, 0, buffer, offset, stream.Length);
           
        }

        #endregion
    }
}
