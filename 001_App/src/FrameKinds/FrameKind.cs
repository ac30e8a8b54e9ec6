namespace FrameKinds
{
    /// <summary>
    /// EncodedPacketBody中的帧种类，占一个字节.
    /// </summary>
    internal enum FrameKind : byte
    {
        /// <summary>
        /// 数据，须确认.
        /// </summary>
        Data,

        /// <summary>
        /// 确认，其ID为所确认的数据帧的ID.
        /// </summary>
        Ack,

        /// <summary>
        /// 关闭会话.
        /// </summary>
        Close
    }
}
