using System;
using System.IO;
using ESBasic;
using ESBasic.Loggers;
using FileItems;

namespace ESPlus.FileTransceiver
{
    /// <summary>
    /// 接收一个文件：传输包依次写入临时文件，收齐后改名为保存路径。中断时临时文件保留，可据其长度续传.
    /// </summary>
    internal class FileReceiver : IFileTransferItem
    {
        private readonly IAgileLogger logger;
        private readonly string projectID;
        private readonly string savePath;
        private readonly string tempFilePath;
        private readonly ulong totalSize;
        private readonly FileStream stream;
        private ulong receivedCount;
        private bool closed;

        /// <summary>
        /// 续传：临时文件中已有receivedCount字节.
        /// </summary>
        public FileReceiver(IAgileLogger logger, string projectID, string tempFilePath, string savePath, ulong fileSize, ulong receivedCount)
        {
            this.logger = logger;
            this.projectID = projectID;
            this.tempFilePath = tempFilePath;
            this.savePath = savePath;
            this.totalSize = fileSize;
            this.receivedCount = receivedCount;
            this.stream = new FileStream(tempFilePath, FileMode.OpenOrCreate, FileAccess.Write);
            this.stream.SetLength((long)receivedCount);
            this.stream.Position = (long)receivedCount;
            if (fileSize == 0)
            {
                this.Complete();
            }
        }

        public FileReceiver(IAgileLogger logger, string projectID, string savePath, ulong fileLength, string tempFileExtendName)
            : this(logger, projectID, savePath + tempFileExtendName, savePath, fileLength, 0)
        {
        }

        public event CbFileSendedProgress FileTransProgress;

        public event CbFileTransDisruptted FileTransDisruptted;

        public event CbGeneric<string> FileTransCompleted;

        public ulong TotalSize
        {
            get { return this.totalSize; }
        }

        public ulong ReceivedCount
        {
            get { return this.receivedCount; }
        }

        public string ProjectName
        {
            get { return Path.GetFileName(this.savePath); }
        }

        public string CurrentTempFilePath
        {
            get { return this.tempFilePath; }
        }

        public string SavePath
        {
            get { return this.savePath; }
        }

        public void HandlePackage(FilePackage package)
        {
            lock (this.stream)
            {
                if (this.closed)
                {
                    return;
                }
                this.stream.Write(package.Data, 0, package.Data.Length);
                this.receivedCount += (ulong)package.Data.Length;
                if (this.receivedCount >= this.totalSize)
                {
                    this.Complete();
                }
            }
            this.FileTransProgress?.Invoke(this.projectID, this.totalSize, this.receivedCount);
            if (this.receivedCount >= this.totalSize)
            {
                this.FileTransCompleted?.Invoke(this.projectID);
            }
        }

        private void Complete()
        {
            this.closed = true;
            this.stream.Close();
            File.Delete(this.savePath);
            File.Move(this.tempFilePath, this.savePath);
        }

        /// <summary>
        /// 停止接收，临时文件保留；此后到达的传输包被丢弃.
        /// </summary>
        public void HandleDisruption(FileTransDisrupttedType type, bool sendAgent, string reFileTransID)
        {
            lock (this.stream)
            {
                if (this.closed)
                {
                    return;
                }
                this.closed = true;
                this.stream.Close();
            }
            this.FileTransDisruptted?.Invoke(this.projectID, type, reFileTransID);
        }
    }
}
