/*
 * Packet body with no bytes: its length is 0 and writing it leaves the buffer untouched.
 */
namespace Framing
{
    /// <summary>
    /// 空包体.
    /// </summary>
    internal class EmptyPacketBody : PacketBody
    {
        public int BodyTotalLength
        {
            get { return 0; }
        }

        public void ToStream(byte[] buffer, int offset)
        {
        }
    }
}
