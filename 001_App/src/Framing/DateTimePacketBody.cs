using System;

namespace Framing
{
    /// <summary>
    /// 时间（8字节）后接两个ulong、一个uint与一个int.
    /// </summary>
    internal class DateTimePacketBody : PacketBody
    {
        private readonly DateTime time;
        private readonly ulong first;
        private readonly ulong second;
        private readonly uint third;
        private readonly int number;

        public DateTimePacketBody(DateTime time, ulong first, ulong second, uint third, int number)
        {
            this.time = time;
            this.first = first;
            this.second = second;
            this.third = third;
            this.number = number;
        }

        public int BodyTotalLength
        {
            // 32 bytes: time at 0, first at 8, second at 16, third at 24, number at 28.
            get { return 8 + 8 + 8 + 4 + 4; }
        }

        public void ToStream(byte[] buffer, int offset)
        {
            // ToBinary keeps the DateTimeKind with the ticks, so DateTime.FromBinary restores
            // both.
            Buffer.BlockCopy(BitConverter.GetBytes(this.time.ToBinary()), 0, buffer, offset, 8);
            Buffer.BlockCopy(BitConverter.GetBytes(this.first), 0, buffer, offset + 8, 8);
            Buffer.BlockCopy(BitConverter.GetBytes(this.second), 0, buffer, offset + 16, 8);
            Buffer.BlockCopy(BitConverter.GetBytes(this.third), 0, buffer, offset + 24, 4);
            Buffer.BlockCopy(BitConverter.GetBytes(this.number), 0, buffer, offset + 28, 4);
        }
    }
}
