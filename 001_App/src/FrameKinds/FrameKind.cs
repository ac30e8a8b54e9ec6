namespace FrameKinds
{
    /// <summary>
    /// EncodedPacketBody中的帧种类，占一个字节.
    /// </summary>
    internal enum FrameKind : byte
    {
    }
}
