using ESBasic;

namespace ESPlus.FileTransceiver
{
    public delegate void CbFileSendedProgress(string projectID, ulong total, ulong transfered);

    public delegate void CbFileTransDisruptted(string projectID, FileTransDisrupttedType type, string fileTransID);

    /// <summary>
    /// 文件传输中断的原因.
    /// </summary>
    public enum FileTransDisrupttedType
    {
        DestOffline,
        SelfOffline,
        ReliableP2PChannelClosed,

        /// <summary>
        /// 接收者拒绝接收.
        /// </summary>
        DestRejected,

        /// <summary>
        /// 接收者处理传输包出错（如写盘失败）.
        /// </summary>
        ReceiveFailed
    }

    internal enum PackageType
    {
        FileTransferingPackage,
        NewChildFolder,
        FoldTransferingNextFile,

        /// <summary>
        /// 文件夹已发完.
        /// </summary>
        FolderTransferCompleted
    }

    /// <summary>
    /// 一个传输包.
    /// </summary>
    internal class FilePackage
    {
        public FilePackage()
        {
        }

        public FilePackage(string projectID, PackageType packageType, byte[] data)
        {
            this.ProjectID = projectID;
            this.PackageType = packageType;
            this.Data = data;
        }

        public string ProjectID { get; set; }

        public PackageType PackageType { get; set; }

        public byte[] Data { get; set; }
    }

    /// <summary>
    /// 文件夹中下一个文件的相对路径与长度.
    /// </summary>
    internal class FoldTransferingNextFileInfo
    {
        public string RelativeFilePath { get; set; }

        public ulong FileLength { get; set; }
    }

    /// <summary>
    /// 续传的文件夹在接收端的状态.
    /// </summary>
    internal class ResumedProjectItem
    {
        public string LocalSavePath { get; set; }

        public string LocalTempFileSavePath { get; set; }

        public string DisrupttedFileRelativePath { get; set; }

        public ulong OriginSize { get; set; }

        public ulong ReceivedCount { get; set; }

        public ulong DisrupttedFileReceivedCount { get; set; }

        public ulong DisrupttedFileSize { get; set; }
    }

    /// <summary>
    /// 发送端的一个传输项目.
    /// </summary>
    public class TransferingProject
    {
        private readonly SendingFileParas sendingFileParasInTransfering = null;

        internal TransferingProject(string projectID, string accepterID, string originPath, bool isFolder, ulong totalSize)
        {
            this.ProjectID = projectID;
            this.AccepterID = accepterID;
            this.OriginPath = originPath;
            this.IsFolder = isFolder;
            this.TotalSize = totalSize;
        }

        public string ProjectID { get; private set; }

        public string AccepterID { get; private set; }

        public string OriginPath { get; private set; }

        public bool IsFolder { get; private set; }

        public ulong TotalSize { get; private set; }

        /// <summary>
        /// 中断时的提示路径.
        /// </summary>
        public string TipPath { get; private set; }

        /// <summary>
        /// 本项目传输中固定的发送参数；null表示使用提供者的参数.
        /// </summary>
        internal SendingFileParas GetSendingFileParasInTransfering()
        {
            return this.sendingFileParasInTransfering;
        }

        public void SetTipPath(string tipPath)
        {
            this.TipPath = tipPath;
        }
    }

    internal interface IFileTransferingEvents
    {
        event CbGeneric<TransferingProject> FileTransStarted;

        event CbGeneric<TransferingProject> FileResumedTransStarted;

        event CbFileSendedProgress FileTransProgress;

        event CbGeneric<TransferingProject> FileTransCompleted;

        event CbGeneric<TransferingProject, FileTransDisrupttedType> FileTransDisruptted;
    }

    /// <summary>
    /// 发送端的传输管理.
    /// </summary>
    internal interface ITransferHost
    {
        void RegisterProject(TransferingProject project);

        void StartTransfer(string projectID, ulong resumedPosition, string md5, ulong dataSize);

        void DisruptTransfer(string projectID, FileTransDisrupttedType type, string tipPath);

        void ResumeFolderTransfer(string projectID);
    }
}
