using System;

namespace Framing
{
    /// <summary>
    /// 2字节结果码.
    /// </summary>
    internal class CodePacketBody : PacketBody
    {
        private readonly ushort resultCode;

        public CodePacketBody(ushort resultCode)
        {
            this.resultCode = resultCode;
        }

        public int BodyTotalLength
        {
            get { return 2; }
        }

        public void ToStream(byte[] buffer, int offset)
        {
            // Byte order is BitConverter's, which is the machine's own.
            Buffer.BlockCopy(BitConverter.GetBytes(this.resultCode), 0, buffer, offset, 2);
        }
    }
}
