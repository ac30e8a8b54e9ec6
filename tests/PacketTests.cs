/*
 * Checks the byte layout of MessageHeader and ProtocolPacket. MessageHeader's field length is
 * static and applies to the whole process. The assembly disables parallel test runs, and the first
 * test restores the length to 11 in a finally block, so other tests see the same header size.
 */
using System;
using App.Packets;
using MessageHeaders;
using Networking;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    public class PacketTests
    {
        [Fact]
        public void UserIdLengthLimitAndFieldLength()
        {
            // The finally block runs even if an assertion fails, so a changed field length never
            // leaks into later tests.
            try
            {
                MessageHeader header = new MessageHeader("12345678901", 1, 0, "", 0);
                // An 11-character ID fits the default field length and gives a 36-byte header. One
                // character more makes ToStream throw.
                Assert.Equal(36, header.ToStream().Length);
                Assert.Equal("12345678901", MessageHeader.FromStream(header.ToStream(), 0).UserID);
                Assert.Throws<Exception>(() => new MessageHeader("123456789012", 1, 0, "", 0).ToStream());
                Assert.Throws<Exception>(() => new MessageHeader("", 1, 0, "用户名称", 0).ToStream()); // 12 UTF-8 bytes
                // A field length of zero is rejected.
                Assert.Throws<Exception>(() => MessageHeader.ConfigureFieldLength(0));

                // With 20 the header grows to 56 bytes, and a 20-character ID round-trips.
                MessageHeader.ConfigureFieldLength(20);
                Assert.Equal(56, MessageHeader.HeaderSize);
                header = new MessageHeader("12345678901234567890", 1, 0, "bob", 0);
                MessageHeader read = MessageHeader.FromStream(header.ToStream(), 0);
                Assert.Equal("12345678901234567890", read.UserID);
                Assert.Equal("bob", read.DestUserID);

                MessageHeader.ConfigureFieldLength(10);
                Assert.Equal(36, MessageHeader.HeaderSize);
                Assert.Equal(36, new MessageHeader("12345678901", 1, 0, "", 0).ToStream().Length);
            }
            finally
            {
                MessageHeader.ConfigureFieldLength(11);
            }
        }

        [Fact]
        public void ShortBufferReadsAsNull()
        {
            // A 10-byte buffer is too short for a header, so FromStream returns null and does not
            // throw.
            Assert.Null(MessageHeader.FromStream(new byte[10], 0));
        }

        [Fact]
        public void ProtocolPacketBytes()
        {
            byte[] data = { 9, 8, 7, 6, 5 };
            byte[] stream = ProtocolPacket.CreateDataMessage(0x0102030405060708UL, data, 1, 3, default).ToStream();
            // The data starts at offset 1 with length 3, so the payload is 8, 7, 6. The stream
            // holds a four-byte prefix, 12 bytes before the data, and the 3 data bytes, 19 bytes
            // in all.
            Assert.Equal(4 + 12 + 3, stream.Length);
            Assert.Equal(0, stream[0]);
            Assert.NotEqual(0, stream[1]);
            EncodedPacketBody body = EncodedPacketBody.Parse(stream, 4);
            Assert.Equal(0x0102030405060708UL, body.GetGramId());
            Assert.Equal(new byte[] { 8, 7, 6 }, body.GetBodyBytes());

            byte[] auth = ProtocolPacket.CreateAuthPostMessage(new byte[] { 1, 2 }).ToStream();
            // The auth packet is expected to start with 1, then the same second byte as the data
            // packet, then two zero bytes, followed by its two payload bytes.
            Assert.Equal(new byte[] { 1, stream[1], 0, 0, 1, 2 }, auth);
            // The token-exchange packet is four bytes long, and its first byte is 8.
            Assert.Equal(4, ProtocolPacket.CreateExchangeTokenMessage().ToStream().Length);
            Assert.Equal(8, ProtocolPacket.CreateExchangeTokenMessage().ToStream()[0]);
        }
    }
}
