using System;
using System.IO;
using System.Threading;
using ESBasic;
using ESBasic.Loggers;
using ESPlus.FileTransceiver;

namespace FileTransfer.Sending
{
    /// <summary>
    /// 在自己的线程上从resumedPosition起按PackageSize分块读出文件并发给接收者，每包之后停SendingSpan毫秒.
    /// Disrupt使发送在下一包之前停止并引发FileTransDisruptted.
    /// </summary>
    internal class ChunkedFileSender : ITransferTask
    {
        protected readonly IAgileLogger logger;
        protected readonly PackageSender packageSender;
        protected readonly string originPath;
        protected readonly string accepterID;
        protected readonly ulong resumedPosition;
        /// <summary>
        /// Null until Disrupt is called and never cleared afterwards, so every later CheckDisrupted
        /// call sees the disruption.
        /// </summary>
        private FileTransDisrupttedType? disruptedType;
        private string tipPath;

        public ChunkedFileSender(IAgileLogger logger, PackageSender packageSender, string originPath, string accepterID, ulong resumedPosition)
        {
            this.logger = logger;
            this.packageSender = packageSender;
            this.originPath = originPath;
            this.accepterID = accepterID;
            this.resumedPosition = resumedPosition;
        }

        public event CbFileSendedProgress FileTransProgress;

        public event CbGeneric<string> FileTransCompleted;

        public event CbFileTransDisruptted FileTransDisruptted;

        public int PackageSize { get; set; }

        public int SendingSpan { get; set; }

        public int FileReadBufferSize { protected get; set; } = 4096;

        public string ProjectID { get; set; }

        public void StartAsync()
        {
            Thread thread = new Thread(delegate ()
            {
                try
                {
                    // Completion is raised only when Run returns true, that is, the whole file was
                    // sent with no disruption.
                    if (this.Run())
                    {
                        this.FileTransCompleted?.Invoke(this.ProjectID);
                    }
                }
                catch (Exception ee)
                {
                    // Any exception from reading or sending is logged and reported as a
                    // SelfOffline disruption on originPath.
                    this.logger.Log(ee, "FileTransfer.Sending.ChunkedFileSender", ErrorLevel.Standard);
                    this.Disrupt(FileTransDisrupttedType.SelfOffline, this.originPath);
                    this.CheckDisrupted();
                }
            });
            // Background, so a transfer in progress does not keep the process alive.
            thread.IsBackground = true;
            thread.Start();
        }

        /// <summary>
        /// Only records the request; the sending thread acts on it before the next package or at
        /// the end of the file.
        /// </summary>
        public void Disrupt(FileTransDisrupttedType type, string tipPath)
        {
            // tipPath is stored before the type, since the type being set is what the sending
            // thread checks.
            this.tipPath = tipPath;
            this.disruptedType = type;
        }

        /// <summary>
        /// 发送整个项目；中断时返回false.
        /// </summary>
        protected virtual bool Run()
        {
            // resumedPosition is both the read offset and the progress already counted, e.g. a
            // 10000-byte file resumed at 4000 reports 4000 of 10000 before the first new package.
            ulong total = (ulong)new FileInfo(this.originPath).Length;
            return this.SendFile(this.originPath, this.resumedPosition, this.resumedPosition, total);
        }

        /// <summary>
        /// 从offset起发送文件的内容；sent与total为整个项目的进度.
        /// </summary>
        protected bool SendFile(string path, ulong offset, ulong sent, ulong total)
        {
            // FileShare.Read lets other readers open the file while it is being sent.
            using (FileStream stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read, this.FileReadBufferSize))
            {
                stream.Position = (long)offset;
                // With PackageSize 0 the first Read returns 0, so nothing is sent and the file
                // counts as complete.
                byte[] buffer = new byte[this.PackageSize];
                int count;
                while ((count = stream.Read(buffer, 0, buffer.Length)) > 0)
                {
                    // A disruption stops the loop before the package just read is sent.
                    if (this.CheckDisrupted())
                    {
                        return false;
                    }
                    // A new array per package, because buffer is reused by the next Read; the last
                    // one is shorter, e.g. 10000 bytes at 4096 give 4096, 4096 and 1808.
                    byte[] data = new byte[count];
                    Buffer.BlockCopy(buffer, 0, data, 0, count);
                    this.packageSender.SendPackage(this.accepterID, new FilePackage(this.ProjectID, PackageType.FileTransferingPackage, data));
                    sent += (ulong)count;
                    this.FileTransProgress?.Invoke(this.ProjectID, total, sent);
                    // A SendingSpan of zero or less sends packages back to back.
                    if (this.SendingSpan > 0)
                    {
                        Thread.Sleep(this.SendingSpan);
                    }
                }
            }
            // A disruption after the last package still suppresses completion.
            return !this.CheckDisrupted();
        }

        /// <summary>
        /// 已被中断时引发FileTransDisruptted并返回true.
        /// </summary>
        protected bool CheckDisrupted()
        {
            // Raises the event on every call while disrupted, so each exit path calls this only
            // once.
            if (this.disruptedType == null)
            {
                return false;
            }
            this.FileTransDisruptted?.Invoke(this.ProjectID, this.disruptedType.Value, this.tipPath);
            return true;
        }
    }
}
