/*
 * Holds a packet body as a raw byte array whose length fits in a ushort, and copies it into or out
 * of a larger buffer.
 */
using System;

using Framing;

namespace Messages.Payload
{
    /// <summary>
    /// 长度不超过ushort.MaxValue的包体.
    /// </summary>
    internal class UShortPacketBody : PacketBody
    {
        private byte[] payload;

        public UShortPacketBody(ushort payloadLen)
        {
            this.payload = new byte[payloadLen];
        }

        public byte[] Payload
        {
            get { return this.payload; }
        }

        public int BodyTotalLength
        {
            get { return this.payload.Length; }
        }

        public void ToStream(byte[] buffer, int offset)
        {
            Buffer.BlockCopy(this.payload, 0, buffer, offset, this.payload.Length);
        }

        public static UShortPacketBody FromOffset(byte[] buffer, int offset)
        {
            // Takes every byte from offset to the end of buffer; e.g. a 10-byte buffer with offset
            // 4 gives a 6-byte body. The cast assumes that tail is at most ushort.MaxValue bytes
            // long.
            UShortPacketBody body = new UShortPacketBody((ushort)(buffer.Length - offset));
            Buffer.BlockCopy(buffer, offset, body.payload, 0, body.payload.Length);
            return body;
        }
    }
}
