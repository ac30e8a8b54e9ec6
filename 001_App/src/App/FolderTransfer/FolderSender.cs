/*
 * Sends a folder tree to one receiver as file packages. On a fresh transfer it first announces
 * every subfolder's relative path, then walks all files, announcing each and waiting for the
 * receiver's Continue before SendFile streams its contents, and finishes with a completion
 * package. resumedPosition is treated as a byte offset into all files laid end to end: whole files
 * before it are skipped, and the file that straddles it resumes mid-way without being announced
 * again. Every package goes to accepterID through packageSender.
 */
using System;
using System.IO;
using System.Threading;
using ESBasic.Loggers;
using ESPlus.FileTransceiver;
using ESPlus.Serialization;
using FileTransfer.Sending;

namespace App.FolderTransfer
{
    /// <summary>
    /// 发送文件夹：先发各子文件夹的相对路径，再逐个发文件——每个文件先发其相对路径与长度，
    /// 等接收者就绪（Continue）后发内容；最后发完成包。续传时跳过resumedPosition之前已发的内容.
    /// </summary>
    internal class FolderSender : ChunkedFileSender
    {
        /// <summary>
        /// Set by Continue and consumed by one wait in Run; being auto-reset, a Continue that
        /// arrives before Run starts waiting is kept until that wait.
        /// </summary>
        private readonly AutoResetEvent continued = new AutoResetEvent(false);
        private readonly ulong dataSize;

        public FolderSender(IAgileLogger logger, PackageSender packageSender, string originPath, string accepterID, string md5, ulong resumedPosition, ulong dataSize)
            : base(logger, packageSender, originPath, accepterID, resumedPosition)
        {
            this.dataSize = dataSize;
        }

        /// <summary>
        /// 接收者已为下一个文件就绪.
        /// </summary>
        public void Continue()
        {
            this.continued.Set();
        }

        protected override bool Run()
        {
            // Folder paths are sent only on a fresh transfer; a resumed transfer goes straight to
            // the files.
            if (this.resumedPosition == 0)
            {
                foreach (string folder in Directory.GetDirectories(this.originPath, "*", SearchOption.AllDirectories))
                {
                    this.Send(PackageType.NewChildFolder, System.Text.Encoding.UTF8.GetBytes(folder.Substring(this.originPath.Length)));
                }
            }

            // Running total of the lengths of the files already walked, which is the current
            // file's starting offset within the whole folder.
            ulong position = 0;
            foreach (string file in Directory.GetFiles(this.originPath, "*", SearchOption.AllDirectories))
            {
                ulong length = (ulong)new FileInfo(file).Length;
                // Example: files of 100 and 50 bytes with resumedPosition 120: the first is
                // skipped because 0 + 100 is not above 120, and the second gets offset 20 and is
                // sent from folder position 120 with no new announcement.
                if (position + length > this.resumedPosition || this.resumedPosition == 0)
                {
                    ulong offset = this.resumedPosition > position ? this.resumedPosition - position : 0;
                    if (offset == 0)
                    {
                        FoldTransferingNextFileInfo info = new FoldTransferingNextFileInfo { RelativeFilePath = file.Substring(this.originPath.Length), FileLength = length };
                        this.Send(PackageType.FoldTransferingNextFile, CompactPropertySerializer.Default.Serialize(info));
                        // Polls every 200 ms so that a disrupted transfer stops waiting instead of
                        // blocking forever on a receiver that never answers.
                        while (!this.continued.WaitOne(200))
                        {
                            if (this.CheckDisrupted())
                            {
                                return false;
                            }
                        }
                    }
                    // Passes both the offset inside the file and the absolute folder position; a
                    // false result aborts the whole folder transfer.
                    if (!this.SendFile(file, offset, position + offset, this.dataSize))
                    {
                        return false;
                    }
                }
                // Advances for skipped files as well, so the positions of later files stay
                // correct.
                position += length;
            }
            this.Send(PackageType.FolderTransferCompleted, new byte[0]);
            return true;
        }

        private void Send(PackageType type, byte[] data)
        {
            this.packageSender.SendPackage(this.accepterID, new FilePackage(this.ProjectID, type, data));
        }
    }
}
