/*
 * Writes the sender ID, the receiver ID, a from-server flag and a counted list of other user IDs
 * into a fixed layout. The numbers use the machine's byte order, as BitConverter gives them.
 */
using System;

namespace Framing
{
    /// <summary>
    /// 发送者ID、接收者ID、是否来自服务器，以及其它端点ID的列表（先写个数）.
    /// </summary>
    internal class KeyListPacketBody : PacketBody
    {
        private readonly ulong postFromUserID;
        private readonly ulong postToUserID;
        private readonly ulong[] otherEndpointUserIDs;
        private readonly bool isPostFromServer;

        public KeyListPacketBody(ulong postFromUserID, ulong postToUserID, ulong[] otherEndpointUserIDs, bool isPostFromServer)
        {
            this.postFromUserID = postFromUserID;
            this.postToUserID = postToUserID;
            // A null list is stored as empty, so it is written as count 0 with no IDs after it.
            this.otherEndpointUserIDs = otherEndpointUserIDs ?? new ulong[0];
            this.isPostFromServer = isPostFromServer;
        }

        public int BodyTotalLength
        {
            // Layout: bytes 0-7 sender, 8-15 receiver, 16 flag, 17-20 count, then 8 bytes per ID;
            // two IDs give 8+8+1+4+16 = 37.
            get { return 8 + 8 + 1 + 4 + 8 * this.otherEndpointUserIDs.Length; }
        }

        public void ToStream(byte[] buffer, int offset)
        {
            Buffer.BlockCopy(BitConverter.GetBytes(this.postFromUserID), 0, buffer, offset, 8);
            Buffer.BlockCopy(BitConverter.GetBytes(this.postToUserID), 0, buffer, offset + 8, 8);
            buffer[offset + 16] = (byte)(this.isPostFromServer ? 1 : 0);
            Buffer.BlockCopy(BitConverter.GetBytes(this.otherEndpointUserIDs.Length), 0, buffer, offset + 17, 4);
            Buffer.BlockCopy(this.otherEndpointUserIDs, 0, buffer, offset + 21, 8 * this.otherEndpointUserIDs.Length);
        }
    }
}
