/*
 * Receives a whole folder over a file transfer and writes it under a local save folder, one file
 * at a time, by handing each file's data to its own FileReceiver. HandlePackage sorts incoming
 * packages: folder packages create directories, a next-file package starts a new FileReceiver,
 * data packages go to the current one, and any other type ends the transfer. The FileReceiver's
 * progress, completion and disruption callbacks are turned into folder-wide events, with progress
 * counted as bytes of finished files plus bytes of the current file. On disruption the state of
 * the half-written file is recorded so the second constructor can resume it later.
 */
using System;
using System.IO;
using System.Text;
using ESPlus.Serialization;
using ESPlus.FileTransceiver;
using ESBasic.Helpers;
using ESBasic.Loggers;
using ESBasic;

namespace FileTransfer.Receiving
{
    internal class FolderReceiver : FileItems.IFileTransferItem
    {
        #region 变量

        private EventSafeTrigger eventSafeTrigger = new EventSafeTrigger(new EmptyAgileLogger(), "ESPlus.FileTransceiver.FileReceiver");

        /// <summary>
        /// The only receiver that data packages reach; each next-file package replaces it, and the
        /// resume constructor sets it up for the interrupted file.
        /// </summary>
        private FileReceiver currentFileReceiver;

        private IAgileLogger logger = new EmptyAgileLogger();

        private string savePath;

        private string currentTempFilePath;

        private string relativePath;

        /// <summary>
        /// Folder-wide byte count, equal to completedFilesSize plus the current file's received
        /// bytes as of the last progress callback.
        /// </summary>
        private ulong receivedCount = 0;

        /// <summary>
        /// Set together with the next field only in OnFileDisruptted, so both stay 0 until a
        /// disruption occurs.
        /// </summary>
        private ulong disruptedFileSize = 0;

        private ulong disruptedFileReceivedCount = 0;

        private ulong totalSize;

        private string projectID = "";

        private string projectName;
        private string tempFileExtendName;
        /// <summary>
        /// Sum of the sizes of fully received files, used as the base for folder-wide progress.
        /// </summary>
        private ulong completedFilesSize = 0;

        #endregion

        /// <summary>
        /// 用于新下载文件夹任务。
        /// </summary>
        /// <param name="logger"></param>
        /// <param name="_projectID"></param>
        /// <param name="save_Path"></param>
        /// <param name="_totalSize"></param>
        public FolderReceiver(IAgileLogger logger, string _projectID, string save_Path, ulong _totalSize, string _tempFileExtendName)
        {
            this.logger = logger;
            this.projectID = _projectID;
            // The suffix is added only when it is missing, so a path that already ends with it is
            // not doubled.
            if (!save_Path.EndsWith(TextCodec.DecodeBase64Unicode("XAA=")))
            {
                save_Path += TextCodec.DecodeBase64Unicode("XAA=");
            }
            this.savePath = save_Path;
            this.tempFileExtendName = _tempFileExtendName;

            string[] pathParts = this.savePath.Trim().Split(new char[] { '\\' });
            // The project name is the second-to-last part of the split. For "D:\Data\Proj\" the
            // parts are "D:", "Data", "Proj" and an empty string, so this picks "Proj". A path
            // with no backslash gives one part, and index -1 throws.
            this.projectName = pathParts[pathParts.Length - 2];

            this.totalSize = _totalSize;

            // Empty static handlers keep these events non-null, because FileTransProgress,
            // FileTransDisruptted and FileTransCompleted are invoked later without a null check.
            this.FileTransCompleted += new CbGeneric<string>(OnNewCompleted);
            this.FileTransDisruptted += new CbFileTransDisruptted(OnNewDisruptted);
            this.FileTransProgress += new CbFileSendedProgress(OnNewProgress);
        }

        #region 构造函数 - 用于断点重传 文件夹续传

        /// <summary>
        /// 用在断点续传中。
        /// </summary>
        /// <param name="logger">The logger.</param>
        /// <param name="item">The item.</param>
        public FolderReceiver(IAgileLogger logger, string _projectID, string _tempFileExtendName, ResumedProjectItem item)
        {
            this.logger = logger;
            this.projectID = _projectID;

            this.savePath = item.LocalSavePath;
            this.tempFileExtendName = _tempFileExtendName;
            string[] pathParts = this.savePath.Trim().Split(new char[] { '\\' });
            this.projectName = pathParts[pathParts.Length - 2];
            this.totalSize = item.OriginSize;
            this.receivedCount = item.ReceivedCount;

            this.FileTransCompleted += new CbGeneric<string>(OnResumedCompleted);
            this.FileTransDisruptted += new CbFileTransDisruptted(OnResumedDisruptted);
            this.FileTransProgress += new CbFileSendedProgress(OnResumedProgress);

            // Bytes of files finished before the interruption. Example: 1000 received in total,
            // 300 of them in the interrupted file, gives 700. This relies on ReceivedCount being
            // at least DisrupttedFileReceivedCount, since the subtraction is unsigned.
            this.completedFilesSize = item.ReceivedCount - item.DisrupttedFileReceivedCount;

            // The interrupted file's path passes the same containment check as new files, and its
            // receiver continues from the stored temp file and byte count.
            string path = this.CombineWithSavePath(item.DisrupttedFileRelativePath);
            this.currentFileReceiver = new FileReceiver(this.logger, this.projectID, item.LocalTempFileSavePath, path, item.DisrupttedFileSize, item.DisrupttedFileReceivedCount);
            this.currentFileReceiver.FileTransDisruptted += new CbFileTransDisruptted(this.OnFileDisruptted);
            this.currentFileReceiver.FileTransCompleted += new CbGeneric<string>(this.OnFileCompleted);
            this.currentFileReceiver.FileTransProgress += new CbFileSendedProgress(this.OnFileProgress);

        }
        #endregion

        #region CombineWithSavePath
        /// <summary>
        /// Joins the relative path to savePath and throws IOException unless the resolved full path
        /// stays inside the resolved save folder. The check ignores case. Example: with save folder
        /// "C:\In\" and relative "..\x.txt", the full path "C:\x.txt" does not start with "C:\In\"
        /// and is rejected. On success it returns the joined string as written, not the normalized
        /// one.
        /// </summary>
        private string CombineWithSavePath(string relative)
        {
            string combined = this.savePath + relative;
            string basePath = Path.GetFullPath(this.savePath);
            if (!basePath.EndsWith(Path.DirectorySeparatorChar.ToString()))
            {
                basePath += Path.DirectorySeparatorChar;
            }
            string fullPath = Path.GetFullPath(combined);
            if (!fullPath.StartsWith(basePath, StringComparison.OrdinalIgnoreCase))
            {
                throw new IOException("The path lies outside the save folder: " + relative);
            }
            return combined;
        }
        #endregion

        #region 保存文件的路径
        public string SavePath
        {
            get { return this.savePath; }
        }
        #endregion

        #region 当前Temp文件的名字
        /// <summary>
        /// Null until the first disruption, because only OnFileDisruptted assigns it.
        /// </summary>
        public string CurrentTempFilePath
        {
            get { return this.currentTempFilePath; }
        }
        #endregion

        #region ReceivedCount 接收数据的大小
        public ulong ReceivedCount
        {
            get { return this.receivedCount; }
        }
        #endregion

        #region GetRelativeSavePath 可能是AAA\aaa.txt 这其中可能包含文件夹，也有可能直接就是文件名
        /// <summary>
        /// The path relative to the save folder of the file that was being received when the last
        /// disruption happened; null before any disruption.
        /// </summary>
        public string GetRelativeSavePath()
        {
            return this.relativePath;
        }
        #endregion

        #region GetDisruptedTotalSize
        public ulong GetDisruptedTotalSize()
        {
            return this.disruptedFileSize;
        }
        #endregion

        #region GetDisruptedReceivedCount 启动重连后 文件读取的位置
        public ulong GetDisruptedReceivedCount()
        {
            return this.disruptedFileReceivedCount;
        }
        #endregion

        #region FileTransProgress
        /// <summary>
        /// string- projectID
        /// int - TotalSize
        /// int - 传输过了的字节数
        /// </summary>
        public event ESPlus.FileTransceiver.CbFileSendedProgress FileTransProgress;

        #endregion

        #region FileTransDisruptted
        /// <summary>
        /// string： projectID
        /// FileTransDisrupttedType 
        /// </summary>
        public event ESPlus.FileTransceiver.CbFileTransDisruptted FileTransDisruptted;

        #endregion

        #region FileTransCompleted
        /// <summary>
        /// string 为 projectID
        /// </summary>
        public event ESBasic.CbGeneric<string> FileTransCompleted;

        #endregion

        #region SingleFileCompleted
        /// <summary>
        /// string 为 接收好的文件的路径。
        /// </summary>
        public event ESBasic.CbGeneric<string> SingleFileCompleted;

        #endregion

        #region HandlePackage
        /// <summary>
        /// 得到文件分块数据包，将其保存到文件中
        /// </summary>
        /// <param name="package"></param>
        public void HandlePackage(FilePackage package)
        {
            try
            {
                // The package data is read as the UTF-8 relative path of the folder.
                // CreateDirectory also creates any missing parent folders.
                if (package.PackageType == PackageType.NewChildFolder)//该datapackage对应新的Folder
                {
                    string folderRelativePath = Encoding.UTF8.GetString(package.Data);
                    string folderPath = this.CombineWithSavePath(folderRelativePath);
                    Directory.CreateDirectory(folderPath);
                }
                else if (package.PackageType == PackageType.FoldTransferingNextFile)//第一个文件或者下个文件 
                {
                    // A previous file that is still incomplete is only logged. The receiver is
                    // replaced anyway and the old one is abandoned.
                    if (this.currentFileReceiver != null && this.currentFileReceiver.TotalSize > this.currentFileReceiver.ReceivedCount)
                    {//文件夹传输却新建了一个文件准备接收，却没有接收完上一个！这种情况不可能出现。假如出现，则记录错误。
                        this.logger.LogWithTime(string.Format(TextCodec.DecodeBase64Unicode("XAABABYAAAAMABUAAAAuACMAAQAYABkAAAAqABgABgAcAAMAAQAeAAsALAAUACIABgAlACMAJwAQAAYAHwADAB8A"), this.currentFileReceiver.ProjectName));
                    }
                    FoldTransferingNextFileInfo nextFileInfo = CompactPropertySerializer.Default.Deserialize<FoldTransferingNextFileInfo>(package.Data, 0);
                    string filePath = this.CombineWithSavePath(nextFileInfo.RelativeFilePath);
                    // The new receiver's events are wired before any data package reaches it, so
                    // its first progress report is already counted.
                    this.currentFileReceiver = new FileReceiver(this.logger, this.projectID, filePath, nextFileInfo.FileLength, this.tempFileExtendName);
                    this.currentFileReceiver.FileTransDisruptted += new CbFileTransDisruptted(this.OnFileDisruptted);
                    this.currentFileReceiver.FileTransCompleted += new CbGeneric<string>(this.OnFileCompleted);
                    this.currentFileReceiver.FileTransProgress += new CbFileSendedProgress(this.OnFileProgress);
                }
                else if (package.PackageType == PackageType.FileTransferingPackage)
                {
                    // This needs a current receiver, set by a next-file package or by the resume
                    // constructor. Otherwise the null access is caught below and reported as a
                    // failed receive.
                    this.currentFileReceiver.HandlePackage(package);
                }
                else
                {
                    // Any package type not handled above is taken as the end of the whole folder
                    // transfer.
                    this.FileTransCompleted.Invoke(this.projectID);
                }
            }
            catch (Exception ex)
            {
                // Every exception here, including a path rejected by CombineWithSavePath, ends in
                // a ReceiveFailed disruption with a null transfer ID.
                this.logger.Log(ex, TextCodec.DecodeBase64Unicode("RQBTAFAAbAB1AHMALgBGAGkAbABlAFQAcgBhAG4AcwBjAGUAaQB2AGUAcgAuAEQAaQByAGUAYwB0AG8AcgB5AFIAZQBjAGUAaQB2AGUAcgAuAFIAZQBjAGUAaQB2AGUA"), ErrorLevel.Standard);
                this.FileTransDisruptted(this.projectID, FileTransDisrupttedType.ReceiveFailed, null);
            }
        }
        #endregion

        #region OnFileProgress
        /// <summary>
        /// 单个文件接收时的进度
        /// </summary>
        /// <param name="projectID"></param>
        /// <param name="totalSize"></param>
        /// <param name="fileReceivedCount"></param>
        private void OnFileProgress(string projectID, ulong totalSize, ulong fileReceivedCount)
        {

            // Example: completed files total 700 bytes and the current file has 150, so 850 is
            // reported against the folder total.
            this.receivedCount = this.completedFilesSize + fileReceivedCount;
            this.FileTransProgress(this.projectID, this.totalSize, this.receivedCount);
            // The finished file's size is added only after its final progress report, so that
            // report is not counted twice. Later files then build on the new base.
            if (fileReceivedCount == totalSize)
            {
                this.completedFilesSize += this.currentFileReceiver.TotalSize;
            }
        }
        #endregion

        #region OnFileCompleted
        /// <summary>
        /// 文件接收完毕
        /// </summary>
        /// <param name="projectID"></param>
        private void OnFileCompleted(string projectID)
        {
            // This is the only event that is null-checked, since no default handler is attached to
            // it.
            if (this.SingleFileCompleted != null)
            {
                this.SingleFileCompleted(projectID);
            }
        }
        #endregion

        #region OnFileDisruptted
        /// <summary>
        /// 记录下当前中断的Temp文件的信息。
        /// </summary>
        /// <param name="projectID"></param>
        /// <param name="type"></param>
        private void OnFileDisruptted(string projectID, FileTransDisrupttedType type, string fileTransID)
        {
            // These values are captured before the event is raised, so handlers can read the
            // resume data through the public getters.
            this.disruptedFileReceivedCount = this.currentFileReceiver.ReceivedCount;
            this.disruptedFileSize = this.currentFileReceiver.TotalSize;
            this.currentTempFilePath = this.currentFileReceiver.CurrentTempFilePath;
            // Removing the save folder prefix gives the relative path, for example "C:\In\" and
            // "C:\In\A\a.txt" give "A\a.txt". This works because every receiver path is built by
            // CombineWithSavePath from savePath.
            this.relativePath = this.currentFileReceiver.SavePath.Substring(this.savePath.Length);

            this.FileTransDisruptted(this.projectID, type, fileTransID);
        }
        #endregion

        #region HandleDisruption
        /// <summary>
        /// 当传输中断后，可以调用这个来重新启动文件传输。
        /// </summary>
        /// <param name="type">中断类型</param>
        public void HandleDisruption(FileTransDisrupttedType type, bool sendAgent, string reFileTransID)
        {
            // The restart goes to the current file's receiver only, so a current receiver must
            // exist. Folder-level counters are left unchanged.
            this.currentFileReceiver.HandleDisruption(type, sendAgent, reFileTransID);
        }
        #endregion



        #region IsFolder
        /// <summary>
        /// 是文件夹。
        /// </summary>
        public bool IsFolder
        {
            // Always true, which tells the caller that this item is a folder transfer.
            get { return true; }
        }
        #endregion

        #region ProjectName
        /// <summary>
        /// 文件夹根节点的名称。
        /// </summary>
        public string ProjectName
        {
            get { return this.projectName; }
        }
        #endregion

        #region TotalSize
        /// <summary>
        /// 所有文件的大小之和。
        /// </summary>
        public ulong TotalSize
        {
            get { return this.totalSize; }
        }
        #endregion

        /// <summary>
        /// No-op handlers attached in the constructors only so that the events are never null when
        /// they are raised.
        /// </summary>
        static void OnNewCompleted(string projectID)
        {
        }

        static void OnNewDisruptted(string projectID, FileTransDisrupttedType type, string fileTransID)
        {
        }

        static void OnNewProgress(string projectID, ulong totalSize, ulong receivedCount)
        {
        }

        static void OnResumedCompleted(string projectID)
        {
        }

        static void OnResumedDisruptted(string projectID, FileTransDisrupttedType type, string fileTransID)
        {
        }

        static void OnResumedProgress(string projectID, ulong totalSize, ulong receivedCount)
        {
        }



    }
}
