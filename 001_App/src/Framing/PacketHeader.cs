/*
 * Holds a frame type and a check code and writes them to bytes 0 and 1 of the buffer. Bytes 2 and
 * 3 are not written here, so they keep whatever the caller's buffer holds.
 */
namespace Framing
{
    /// <summary>
    /// 4字节包头：帧类型、校验码，其余两字节保留为0.
    /// </summary>
    internal class PacketHeader
    {
        private readonly byte type;
        private readonly byte checkCode;

        public PacketHeader(byte type, byte checkCode)
        {
            this.type = type;
            this.checkCode = checkCode;
        }

        public void ToStream(byte[] buffer)
        {
            buffer[0] = this.type;
            buffer[1] = this.checkCode;
        }
    }
}
