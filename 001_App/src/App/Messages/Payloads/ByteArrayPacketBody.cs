/*
 * Wraps a byte array as a packet body whose length is the array length. ToStream writes those
 * bytes into a caller's buffer at an offset, and FromDataAtOffset builds a body from a buffer's
 * tail.
 */
using Framing;
using System;

namespace App.Messages.Payloads
{
     class ByteArrayPacketBody : PacketBody
    {
          byte[] data;
          public ByteArrayPacketBody(byte[] _data)
          {
              // The array is kept by reference, so later changes by the caller show through
              // GetData and ToStream.
              this.data = _data;
          }

          public byte[] GetData()
          {
              return this.data;
          }

          public int BodyTotalLength
        {
            get { return data.Length; }
        }
          public void ToStream(byte[] buff, int start)
        {
            System.Buffer.BlockCopy(this.data, 0, buff, start, this.data.Length);
        }

          public static ByteArrayPacketBody FromDataAtOffset(byte[] buff, int start)
        {
            // Copies everything from start to the end of buff. For example, a 10-byte buffer with
            // start 4 gives a 6-byte body, and start equal to the buffer length gives an empty
            // one.
            byte[] data = new byte[buff.Length - start];
            System.Buffer.BlockCopy(buff, start, data, 0, data.Length);
            return new ByteArrayPacketBody(data);
        }
    }
}
