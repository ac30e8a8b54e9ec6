/*
 * Carries one DateTime as an 8-byte body. It is written as a double count of milliseconds since a
 * parsed reference moment and read back by adding that count to the same moment.
 */
using System;
using System.Text;

namespace Timestamps
{
    class TimestampBody : Framing.PacketBody
    {
        DateTime time = DateTime.Now;

        public TimestampBody() { }
        public TimestampBody(DateTime dt)
        {
            time = dt;
        }

        public DateTime GetTimestamp()
        {
               return time;
        }

        #region IMessageBody 成员

        public int BodyTotalLength
        {
            get { return 8; }
        }

        public void ToStream(byte[] buffer, int offset)
        {
                      // BitConverter.GetBytes on a double yields exactly 8 bytes, matching
                      // BodyTotalLength. A time before the reference moment gives a negative
                      // count.
                      TimeSpan elapsed = time - DateTime.Parse(TextCodec.DecodeBase64Unicode("MgAwADEAMAAtADAAMQAtADAAMQAgADAAMAA6ADAAMAA6ADAAMAA="));
               double milliseconds = elapsed.TotalMilliseconds;
            
            byte[] bytes = BitConverter.GetBytes(milliseconds);
               Buffer.BlockCopy(bytes, 0, buffer, offset, 8);
        }

        public static TimestampBody FromStream(byte[] buffer, int offset)
        {
                      // Reads the double in machine byte order, so the sender needs the same
                      // endianness and the same parsed reference moment for the value to
                      // round-trip.
                      double milliseconds = BitConverter.ToDouble(buffer, offset);
               DateTime dt = DateTime.Parse(TextCodec.DecodeBase64Unicode("MgAwADEAMAAtADAAMQAtADAAMQAgADAAMAA6ADAAMAA6ADAAMAA=")).AddMilliseconds(milliseconds);

            return new TimestampBody(dt);
        }

        #endregion


    }
}
