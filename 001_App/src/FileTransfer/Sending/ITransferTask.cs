using ESBasic;
using ESPlus.FileTransceiver;

namespace FileTransfer.Sending
{
    /// <summary>
    /// 发送一个传输项目的任务.
    /// </summary>
    internal interface ITransferTask
    {
        event CbFileSendedProgress FileTransProgress;

        event CbGeneric<string> FileTransCompleted;

        event CbFileTransDisruptted FileTransDisruptted;

        int PackageSize { get; set; }

        int SendingSpan { get; set; }

        /// <summary>
        /// Write-only; ChunkedFileSender uses it as the FileStream buffer size, 4096 by default.
        /// </summary>
        int FileReadBufferSize { set; }

        string ProjectID { get; set; }

        void StartAsync();

        /// <summary>
        /// Only requests a stop; the task raises FileTransDisruptted itself.
        /// </summary>
        void Disrupt(FileTransDisrupttedType type, string tipPath);
    }
}
