namespace ESFramework.Server
{
    /// <summary>
    /// 收到的消息的种类.
    /// </summary>
    internal enum MessageKind
    {
        /// <summary>
        /// 客户端发来的消息，把发送者绑定到其连接上.
        /// </summary>
        RequestToBind
    }
}
