namespace ESPlus.FileTransceiver
{
    /// <summary>
    /// 发送文件的参数：每包字节数与两包之间的间隔.
    /// </summary>
    internal class SendingFileParas
    {
        public SendingFileParas(int filePackageSize, int sendingSpanInMSecs)
        {
            this.FilePackageSize = filePackageSize;
            this.SendingSpanInMSecs = sendingSpanInMSecs;
        }

        public int FilePackageSize { get; private set; }

        public int SendingSpanInMSecs { get; private set; }
    }

    /// <summary>
    /// 给出向某用户发送文件的参数.
    /// </summary>
    internal interface IFileParasProvider
    {
        SendingFileParas CreateSendingParas(string destUserID);
    }
}
