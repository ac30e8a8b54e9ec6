/*
 * Builds framed protocol packets from a header and a body and serializes them into one byte array.
 * Each static factory pairs a header with a distinct kind value (0 through 8) and the process-wide
 * check code with a matching body type; two factories supply no body and get an empty one. The
 * check code is drawn once per process in the static constructor from 1 to 254, because
 * Random.Next excludes its upper bound, so it is never zero. ToStream allocates room for a 4-byte
 * header plus the body's total length and lets each part write itself into that array.
 */
using System;
using ESBasic;
using ESFramework;
using App.Messages.Payloads;
using FrameKinds;
using Framing;
using Messages.Payload;
using Networking;

namespace App.Packets
{
    /// <summary>
    /// 协议数据包。
    /// </summary>
    internal class ProtocolPacket
    {
        /// <summary>
        /// 消息校验码（就是随机数啦），用以防址检测。同一帧中的访问均为同一校验码。
        /// 该值不是实例属性，是为了防止大量实例化。
        /// </summary>
        static byte checkCode;

        #region 属性

        private PacketHeader header;
        private PacketBody body;

        #region 下面是两个辅助方法。

        /// <summary>
        /// 返回包头。
        /// </summary>
        public PacketHeader GetHeader()
        {
            return header;
        }

        /// <summary>
        /// 返回包体.
        /// </summary>
        public PacketBody GetBody()
        {
            return body;
        }

        #endregion
        #endregion

        #region 初始化

        /// <summary>
        /// 静态构造函数，初始化校验码。
        /// </summary>
        static ProtocolPacket()
        {
            //不能是0，识别时用到之。
            checkCode = (byte)new Random().Next(1, byte.MaxValue);
        }

        /// <summary>
        /// 以包头、包体初始化。
        /// </summary>
        public ProtocolPacket(PacketHeader _header, PacketBody _body)
        {
            header = _header;
            // A null body is replaced by an empty body, so ToStream never dereferences a null
            // body; the UDP-address and token-exchange factories depend on this.
            body = _body ?? new EmptyPacketBody();
        }

        #endregion

        #region 包数据初始化，由包装器调用。

        /// <summary>
        /// 建立DataMessage帧。
        /// </summary>
        public static ProtocolPacket CreateDataMessage(
            ulong _gramID, byte[] _data, int _offset, int _count, FrameKind _kind)
        {
            //创建包头.
            PacketHeader _header = new PacketHeader(0, checkCode);

            //创建包体.
            EncodedPacketBody _body = new EncodedPacketBody(_gramID, _data, _offset, _count, _kind);

            return new ProtocolPacket(_header, _body);
        }

        /// <summary>
        /// 建立AuthPostMessage。
        /// </summary>
        public static ProtocolPacket CreateAuthPostMessage(byte[] _vertifyCode)
        {
            PacketHeader _header = new PacketHeader(1, checkCode);
            ByteArrayPacketBody _body = new ByteArrayPacketBody(_vertifyCode);
            return new ProtocolPacket(_header, _body);
        }

        /// <summary>
        /// 建立AuthResultMessage。
        /// </summary>
        public static ProtocolPacket CreateAuthResultMessage(ulong _postFromUserID, ulong _postToUserID, ulong[] otherEndpointUserIDs,
           bool _isPostFromServer)
        {
            PacketHeader _header = new PacketHeader(2, checkCode);
            // The user IDs, the list of other endpoint IDs and the server flag go straight into
            // the key-list body.
            KeyListPacketBody _body = new KeyListPacketBody(_postFromUserID, _postToUserID, otherEndpointUserIDs, _isPostFromServer);
            return new ProtocolPacket(_header, _body);
        }

        /// <summary>
        /// 建立Heart Beat message。
        /// </summary>
        public static ProtocolPacket CreateHeartBeatMessage()
        {
            PacketHeader _header = new PacketHeader(3, checkCode);
            // The heartbeat body records local time from DateTime.Now at the moment of creation.
            Timestamps.TimestampBody _body = new Timestamps.TimestampBody(DateTime.Now);
            return new ProtocolPacket(_header, _body);
        }

        /// <summary>
        /// 建立InformUdpSocketAddressMessage。
        /// </summary>
        public static ProtocolPacket CreateInformUdpAddressMessage()
        {
            PacketHeader header = new PacketHeader(7, checkCode);
            return new ProtocolPacket(header, null);
        }

        /// <summary>
        /// 建立ExchangeTokenMessage.
        /// </summary>
        public static ProtocolPacket CreateExchangeTokenMessage()
        {
            PacketHeader header = new PacketHeader(8, checkCode);
            return new ProtocolPacket(header, null);
        }

        /// <summary>
        /// 无连接的消息.
        /// </summary>
        public static ProtocolPacket CreateConnectionlessMessage(DateTime _time, uint _un1, ulong _un2, uint _un3, int _n)
        {
            PacketHeader _header = new PacketHeader(4, checkCode);
            // The five numeric arguments are passed to the body unchanged; this factory does not
            // interpret them.
            DateTimePacketBody _body = new DateTimePacketBody(_time, _un1, _un2, _un3, _n);
            return new ProtocolPacket(_header, _body);
        }

        /// <summary>
        /// 建立NetMessage.
        /// </summary>
        public static ProtocolPacket CreateNetMessage(ushort _userCommand)
        {
            PacketHeader _header = new PacketHeader(5, checkCode);
            UShortPacketBody _body = new UShortPacketBody(_userCommand);
            return new ProtocolPacket(_header, _body);
        }

        /// <summary>
        /// 建立NetResultMessage.
        /// </summary>
        public static ProtocolPacket CreateNetResultMessage(ushort _resultCod)
        {
            PacketHeader _header = new PacketHeader(6, checkCode);
            CodePacketBody _body = new CodePacketBody(_resultCod);
            return new ProtocolPacket(_header, _body);
        }

        #endregion


        /// <summary>
        /// 获得包的字节流.
        /// </summary>
        public byte[] ToStream()
        {
            //首先建立相应大小的数据.
            byte[] stream = new byte[4 + body.BodyTotalLength];

            //放入包头.
            header.ToStream(stream);

            //放入包体.
            body.ToStream(stream, 4);
            // Example: a body whose BodyTotalLength is 10 gives a 14-byte array, with the header
            // in bytes 0 to 3 and the body in bytes 4 to 13. The header must fit in the first 4
            // bytes, because the body write starts at offset 4.
            return stream;
        }

    }
}
