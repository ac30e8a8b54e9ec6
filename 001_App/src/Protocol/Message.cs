/*
 * A message exposes its header, the address it came from, and its bytes for sending.
 */
using System.Net;
using Envelopes;

namespace Protocol
{
    /// <summary>
    /// 消息：消息头、来源地址及其字节流.
    /// </summary>
    internal interface Message
    {
        ResponseContext Header { get; }

        IPEndPoint SourceAddress { get; }

        byte[] ToStream();
    }
}
