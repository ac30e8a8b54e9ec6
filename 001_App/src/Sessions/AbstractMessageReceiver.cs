/*
 * Runs a blocking read loop on one connection and passes each decoded message, with this
 * connection, to the callback given at construction. ReceiveMessages reads the binary format: a
 * header the size of the caller's buffer, then a body whose length the header gives.
 * ReceiveContracts reads text contracts, which the descriptor cuts out and checks. Both loops end
 * quietly on end of stream, on data they can't parse, or on any exception.
 */
using System;
using System.Net;
using System.Net.Sockets;
using App.Networking;
using App.P2P.Messages;
using ESBasic;
using Envelopes;
using MessageHeaders;
using Messages;
using Protocol;

namespace Sessions
{
    /// <summary>
    /// 在连接上逐个读出消息（MessageHeader及其后的消息体）并交给回调.
    /// </summary>
    internal abstract class AbstractMessageReceiver : ClientConnection
    {
        private readonly CbGeneric<ClientConnection, Message> messageReceived;

        protected AbstractMessageReceiver(NetworkStream netStream, IPEndPoint address, CbGeneric<ClientConnection, Message> messageReceived)
            : base(netStream, address)
        {
            this.messageReceived = messageReceived;
        }

        /// <summary>
        /// 读到连接断开或数据无法解析为止.
        /// </summary>
        public void ReceiveMessages(byte[] headerBuffer)
        {
            try
            {
                // The loop ends when the peer closes the stream before a full header has arrived.
                while (this.ReadFully(headerBuffer))
                {
                    MessageHeader header = MessageHeader.FromStream(headerBuffer, 0);
                    if (header == null)
                    {
                        return;
                    }
                    // A body length of 0 gives an empty array; ReadFully then returns true at
                    // once, and the message is still delivered.
                    byte[] body = new byte[header.MessageBodyLength];
                    if (!this.ReadFully(body))
                    {
                        return;
                    }
                    this.messageReceived(this, new ContractPacket(header, body, 0, this.UserAddress));
                    this.FirstMessageReceived = true;
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// 按descriptor读出文本契约，读到连接断开或契约无法解析为止.
        /// </summary>
        public void ReceiveContracts(ContractDescriptor descriptor, int maxMessageSize)
        {
            MessageReader reader = new MessageReader(new DelimitedStreamReader(this.NetStream, maxMessageSize, descriptor.EndToken, descriptor), this.UserAddress, null);
            try
            {
                int count;
                // Each read fills the reader's buffer from BasePosition for at most Capacity
                // bytes, then reports the count through Update. A read of 0 means the peer closed
                // the stream.
                while ((count = this.NetStream.Read(reader.Buffer, reader.BasePosition, reader.Capacity)) > 0)
                {
                    reader.Update(count);
                    for (string contract = reader.NextContract(); contract != null; contract = reader.NextContract())
                    {
                        // DeserializeMessage runs only after Check accepts the contract; a failed
                        // check or a null result ends reading.
                        MessageFormat format = descriptor.Check(contract) ? descriptor.DeserializeMessage(contract) : null;
                        if (format == null)
                        {
                            return;
                        }
                        this.messageReceived(this, new ParsedMessage(format, contract, this.UserAddress));
                        this.FirstMessageReceived = true;
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Fills the whole buffer over as many reads as needed. It returns false if the stream ends
        /// first, for example when 3 bytes arrive before close on a 4-byte buffer.
        /// </summary>
        private bool ReadFully(byte[] buffer)
        {
            int offset = 0;
            while (offset < buffer.Length)
            {
                int count = this.NetStream.Read(buffer, offset, buffer.Length - offset);
                if (count <= 0)
                {
                    return false;
                }
                offset += count;
            }
            return true;
        }
    }
}
