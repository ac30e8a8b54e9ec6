/*
 * Defines the five file-transfer message types, 60301 through 60305, and the bodies exchanged for
 * them. These are the request describing a file or folder project, the receiver's answer with a
 * resume point, and the disruption notice with its cause.
 */
namespace ESPlus.Application.FileTransfering
{
    /// <summary>
    /// 文件传输的消息类型.
    /// </summary>
    internal class FileMessageTypeRoom
    {
        private const int StartKey = 60300;

        /// <summary>
        /// 发送者请求发送一个项目.
        /// </summary>
        public int FileTransRequest { get { return StartKey + 1; } }

        /// <summary>
        /// 接收者接受或拒绝.
        /// </summary>
        public int FileTransRespond { get { return StartKey + 2; } }

        /// <summary>
        /// Carries file data. On the client a package of type FoldTransferingNextFile also prompts
        /// a FileTransContinue reply.
        /// </summary>
        public int FilePackage { get { return StartKey + 3; } }

        /// <summary>
        /// 接收者已为文件夹中的下一个文件就绪.
        /// </summary>
        public int FileTransContinue { get { return StartKey + 4; } }

        /// <summary>
        /// Sent by either party, and also by OnUserOffline in the base controller when one side
        /// leaves.
        /// </summary>
        public int FileTransDisruptted { get { return StartKey + 5; } }

        public bool Contains(int messageType)
        {
            // The base is excluded and base plus five is included, so exactly 60301–60305 match. A
            // type numbered above 60305 would not be claimed by CanProcess unless this bound were
            // raised.
            return messageType > StartKey && messageType <= StartKey + 5;
        }
    }

    internal class FileTransRequestContract
    {
        /// <summary>
        /// Parameterless constructors in these contracts let a serializer create them before
        /// filling the properties.
        /// </summary>
        public FileTransRequestContract()
        {
        }

        public FileTransRequestContract(string projectID, string projectName, ulong totalSize, bool isFolder)
        {
            this.ProjectID = projectID;
            this.ProjectName = projectName;
            this.TotalSize = totalSize;
            this.IsFolder = isFolder;
        }

        public string ProjectID { get; set; }

        public string ProjectName { get; set; }

        /// <summary>
        /// Byte count of the file, or the sum of every file under the folder, as BeginSendFile
        /// computes it.
        /// </summary>
        public ulong TotalSize { get; set; }

        public bool IsFolder { get; set; }
    }

    /// <summary>
    /// 接收者的答复；ResumedPosition为续传的起点.
    /// </summary>
    internal class FileTransRespondContract
    {
        public FileTransRespondContract()
        {
        }

        public FileTransRespondContract(string projectID, bool accepted, ulong resumedPosition)
        {
            this.ProjectID = projectID;
            this.Accepted = accepted;
            this.ResumedPosition = resumedPosition;
        }

        public string ProjectID { get; set; }

        public bool Accepted { get; set; }

        /// <summary>
        /// Bytes already held in the receiver's temporary file; it is zero for folders and for
        /// refusals.
        /// </summary>
        public ulong ResumedPosition { get; set; }
    }

    internal class FileTransDisrupttedContract
    {
        public FileTransDisrupttedContract()
        {
        }

        public FileTransDisrupttedContract(string projectID, ESPlus.FileTransceiver.FileTransDisrupttedType disrupttedType)
        {
            this.ProjectID = projectID;
            this.DisrupttedType = disrupttedType;
        }

        public string ProjectID { get; set; }

        public ESPlus.FileTransceiver.FileTransDisrupttedType DisrupttedType { get; set; }
    }
}
