/*
 * Numbers the framework's basic message types consecutively from 60001 to 60012 as offsets from
 * StartKey. Contains tests whether a type falls within that block.
 */
namespace ESPlus.Application.Basic
{
    /// <summary>
    /// 框架基本功能的消息类型.
    /// </summary>
    internal class BasicMessageTypeRoom
    {
        private const int StartKey = 60000;

        public int Logon { get { return StartKey + 1; } }

        public int HeartBeat { get { return StartKey + 2; } }

        public int PingByServer { get { return StartKey + 3; } }

        public int PingByP2PChannel { get { return StartKey + 4; } }

        public int PingAck { get { return StartKey + 5; } }

        public int GetMyIPE { get { return StartKey + 6; } }

        public int GetUserIPE { get { return StartKey + 7; } }

        public int GetAllOnlineUsers { get { return StartKey + 8; } }

        public int QueryOnline { get { return StartKey + 9; } }

        public int KickOut { get { return StartKey + 10; } }

        public int BeingPushedOutNotify { get { return StartKey + 11; } }

        public int BeingKickedOutNotify { get { return StartKey + 12; } }

        public bool Contains(int messageType)
        {
            // The lower bound is strict: 60000 gives false, 60001 and 60012 give true, and 60013
            // gives false.
            return messageType > StartKey && messageType <= StartKey + 12;
        }
    }
}
