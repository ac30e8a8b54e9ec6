/*
 * Wraps a slice of a byte array as a packet body with a 12-byte header that holds a 64-bit gram id
 * and a kind byte. Parse reads the header and wraps the rest of the array without copying it.
 * ToStream writes the header and payload into a caller's buffer. GetBodyBytes returns the payload
 * and copies it only when the slice does not cover the whole array.
 */
namespace Networking;

using Framing;
using FrameKinds;
using System;

internal class EncodedPacketBody(ulong gramID, byte[] _data, int _offset, int len, FrameKind type) : PacketBody
{
    public int GetOffset()
    {
        return _offset;
    }

    public int BodyTotalLength
    {
        get
        {
            // This includes the header, e.g. len 88 gives 100, the space ToStream needs starting
            // at its offset.
            return len + HeaderLength;
        }
    }
    public ulong GetGramId()
    {
        return gramID;
    }

    public FrameKind GetKind()
    {
        return type;
    }

    /// <summary>
    /// Only the kind byte that ToStream writes changes; the id and the payload slice stay the same.
    /// </summary>
    public void SetKind(FrameKind kind)
    {
        type = kind;
    }

    public byte[] GetData()
    {
        return _data;
    }

    public int GetLength()
    {
        return len;
    }
    public static EncodedPacketBody Parse(byte[] buffer, int offset)
    {
        ulong gramId = BitConverter.ToUInt64(buffer, offset);
        FrameKind kind = (FrameKind)buffer[offset + 8];
        // The header is 12 bytes: an 8-byte id, 1 kind byte, then 3 skipped bytes. The payload
        // runs to the array end, e.g. offset=0 in a 100-byte array gives offset 12 and length 88.
        return new EncodedPacketBody(gramId, buffer, offset + HeaderLength, buffer.Length - offset - HeaderLength, kind);
    }

    public byte[] GetBodyBytes()
    {
        // When the slice covers the whole array, the shared array itself is returned, so changes
        // through it affect this body.
        if (_offset == 0 && len == _data.Length)
        {
            return _data;
        }
        byte[] body = new byte[len];
        Buffer.BlockCopy(_data, _offset, body, 0, len);
        return body;
    }
    public void ToStream(byte[] buffer, int offset)
    {
        // BitConverter uses machine byte order, the same order Parse reads with ToUInt64.
        byte[] idBytes = BitConverter.GetBytes(gramID);
        Buffer.BlockCopy(idBytes, 0, buffer, offset, 8);
        buffer[offset + 8] = (byte)type;
        // Header bytes 9 to 11 are not written and keep whatever the buffer already held.
        Buffer.BlockCopy(_data, _offset, buffer, offset + HeaderLength, len);
    }

    public static int HeaderLength = 12;
}
