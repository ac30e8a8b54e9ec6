namespace Envelopes
{
    /// <summary>
    /// 二进制消息头，其后紧跟长度为MessageBodyLength的消息体.
    /// </summary>
    internal interface IMessage : ResponseContext
    {
        int MessageBodyLength { get; }

        int HeaderLength { get; }

        /// <summary>
        /// Writes only the header, HeaderLength bytes from offset; the body is copied separately.
        /// </summary>
        void ToStream(byte[] buffer, int offset);
    }
}
