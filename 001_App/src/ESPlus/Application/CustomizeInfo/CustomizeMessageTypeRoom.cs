/*
 * Assigns the custom-information message types 60201 through 60207, apart from the P2P range
 * (60101–60108) and the file-transfer range (60301–60305).
 */
namespace ESPlus.Application.CustomizeInfo
{
    /// <summary>
    /// 自定义信息的消息类型.
    /// </summary>
    internal class CustomizeMessageTypeRoom
    {
        private const int StartKey = 60200;

        public int InformationByPost { get { return StartKey + 1; } }

        public int InformationBySend { get { return StartKey + 2; } }

        public int InformationNeedAck { get { return StartKey + 3; } }

        public int Ack { get { return StartKey + 4; } }

        public int BlobInformation { get { return StartKey + 5; } }

        public int Request { get { return StartKey + 6; } }

        public int Response { get { return StartKey + 7; } }
    }
}
