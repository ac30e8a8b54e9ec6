using ESPlus.FileTransceiver;

namespace Transport2
{
    /// <summary>
    /// 把传输包发给接收者.
    /// </summary>
    internal interface PackageSender
    {
        void SendPackage(string destUserID, FilePackage package);
    }
}
