// Stand-in for the ESBasic library's DataBuffer: a window on a byte array.
using System;

namespace ESBasic
{
    [Serializable]
    public class DataBuffer
    {
        public DataBuffer(byte[] data, int offset, int length)
        {
            this.Data = data;
            this.Offset = offset;
            this.Length = length;
        }

        public byte[] Data { get; private set; }

        public int Offset { get; private set; }

        public int Length { get; private set; }
    }
}
