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

    public void SetKind(FrameKind a)
    {
        type = a;
    }

    public byte[] GetData()
    {
        return _data;
    }

    public int GetLength()
    {
        return len;
    }
    public static EncodedPacketBody Parse(byte[] a, int b)
    {
        ulong gramId = BitConverter.ToUInt64(a, b);
        FrameKind kind = (FrameKind)a[b + 8];
        // The header is 12 bytes: an 8-byte id, 1 kind byte, then 3 skipped bytes. The payload
        // runs to the array end, e.g. b=0 in a 100-byte array gives offset 12 and length 88.
        return new EncodedPacketBody(gramId, a, b + 12, a.Length - b - 12, kind);
    }

    public byte[] GetBodyBytes()
    {
        // When the body spans the whole array, the shared array itself is returned, not a copy.
        if (_offset == 0 && len == _data.Length)
        {
            return _data;
        }
        byte[] a = new byte[len];
        Buffer.BlockCopy(_data, _offset, a, 0, len);
        return a;
    }
    public void ToStream(byte[] a, int b)
    {
        byte[] idBytes = BitConverter.GetBytes(gramID);
        Buffer.BlockCopy(idBytes, 0, a, b, 8);
        a[b + 8] = (byte)type;
        Buffer.BlockCopy(_data, _offset, a, b + 12, len);
    }

    public static int HeaderLength = 12;
}
