/*
 * Accumulates bytes received on one connection in a fixed buffer and cuts them into
 * newline-terminated contract strings. MessageReader exposes the free tail of that buffer so the
 * caller reads network data straight into it at BasePosition, reports the amount with Update, and
 * then calls NextContract until it returns null. After each contract is cut out, the leftover
 * bytes are moved to the front of the buffer.
 */
using System.IO;
using System.Net;
using System.Net.Sockets;
using App.Encoding;

namespace App.Networking
{
    /// <summary>
    /// 收到的字节的缓冲区，按结束符切出契约文本；一个契约超过maxMessageSize时抛出IOException.
    /// </summary>
    internal class DelimitedStreamReader
    {
        private readonly byte[] endToken;
        private readonly ContractFormatter formatter;

        public DelimitedStreamReader(NetworkStream stream, int maxMessageSize, string endToken, ContractFormatter formatter)
        {
            // The buffer size caps how many unconsumed bytes can be held at once, and so the
            // length of a single contract.
            this.Buffer = new byte[maxMessageSize];
            // The end token is matched as bytes encoded by the same formatter that later decodes
            // the contract, so both sides agree on its encoding.
            this.endToken = formatter.GetBytes(endToken);
            this.formatter = formatter;
        }

        public byte[] Buffer { get; private set; }

        /// <summary>
        /// 缓冲区中已有的字节数.
        /// </summary>
        public int Count { get; set; }

        /// <summary>
        /// 切出下一个完整的契约（含结束符）；没有时返回null.
        /// </summary>
        public string Next()
        {
            // Scans from index 0 on every call; with a one-byte token and Count 10 it tests
            // positions 0 through 9.
            for (int end = 0; end + this.endToken.Length <= this.Count; end++)
            {
                if (this.EndsAt(end))
                {
                    int length = end + this.endToken.Length;
                    string contract = this.formatter.GetString(this.Buffer, 0, length);
                    // Shifts the remaining bytes to the front so the next contract always starts
                    // at index 0; example: Count 30 with a 12-byte contract leaves 18 bytes at
                    // positions 0 to 17.
                    System.Buffer.BlockCopy(this.Buffer, length, this.Buffer, 0, this.Count - length);
                    this.Count -= length;
                    return contract;
                }
            }
            // A full buffer with no end token can never complete, since there is no room left to
            // read into, so it throws rather than returning null forever.
            if (this.Count == this.Buffer.Length)
            {
                throw new IOException();
            }
            return null;
        }

        private bool EndsAt(int position)
        {
            for (int i = 0; i < this.endToken.Length; i++)
            {
                if (this.Buffer[position + i] != this.endToken[i])
                {
                    return false;
                }
            }
            return true;
        }
    }

    /// <summary>
    /// 一个连接上的契约读取：数据读入Buffer的BasePosition起至多Capacity字节，Update后以NextContract取出契约.
    /// </summary>
    internal class MessageReader
    {
        private readonly DelimitedStreamReader reader;

        public MessageReader(DelimitedStreamReader reader, IPEndPoint source, object tag)
        {
            this.reader = reader;
        }

        public byte[] Buffer
        {
            get { return this.reader.Buffer; }
        }

        public int BasePosition
        {
            get { return this.reader.Count; }
        }

        public int Capacity
        {
            // Becomes zero once the buffer is full, and the next call to NextContract then throws.
            get { return this.reader.Buffer.Length - this.reader.Count; }
        }

        /// <summary>
        /// Must be called after bytes are written at BasePosition and before NextContract, or the
        /// reader will not see them.
        /// </summary>
        public void Update(int bytesRead)
        {
            this.reader.Count += bytesRead;
        }

        public string NextContract()
        {
            return this.reader.Next();
        }
    }
}
