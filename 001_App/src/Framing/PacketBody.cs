/*
 * A packet body reports its byte length and writes those bytes at a given offset.
 */
namespace Framing
{
    /// <summary>
    /// 包体：长度与写入字节流.
    /// </summary>
    internal interface PacketBody
    {
        int BodyTotalLength { get; }

        void ToStream(byte[] buffer, int offset);
    }
}
