using ESBasic;
using ESPlus.FileTransceiver;

namespace FileItems
{
    /// <summary>
    /// 接收端的一个传输项目（文件或文件夹）.
    /// </summary>
    internal interface IFileTransferItem
    {
        event CbFileSendedProgress FileTransProgress;

        event CbFileTransDisruptted FileTransDisruptted;

        event CbGeneric<string> FileTransCompleted;

        string SavePath { get; }

        ulong TotalSize { get; }

        ulong ReceivedCount { get; }

        void HandlePackage(FilePackage package);

        /// <summary>
        /// Ends receipt of this item; type gives the reason it stopped.
        /// </summary>
        void HandleDisruption(FileTransDisrupttedType type, bool sendAgent, string reFileTransID);
    }
}
