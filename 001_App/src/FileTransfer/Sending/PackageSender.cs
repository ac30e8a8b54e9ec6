using ESPlus.FileTransceiver;

namespace FileTransfer.Sending
{
    /// <summary>
    /// 把传输包发给接收者.
    /// </summary>
    internal interface PackageSender
    {
        /// <summary>
        /// ChunkedFileSender calls this from its own thread, once per package, in file order.
        /// </summary>
        void SendPackage(string destUserID, FilePackage package);
    }
}
