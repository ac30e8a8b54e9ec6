using ESPlus.Application.FileTransfering;
using ESFramework;
using ESFramework.Server;
using Protocol2;


namespace FileTransfers
{
    internal class ServerFileController : FileControllerBase, IBaseFileController, ESPlus.Application.FileTransfering.Server.IFileController
    {
        private IP2PNetwork messageTransceiver = null;

        public ServerFileController()
        {
        }

        public void SetSender(IP2PNetwork mt)
        {
            this.messageTransceiver = mt;
        }

        protected override void SendMessage(Message msg)
        {
            this.messageTransceiver.SendMessage(msg, ActionTypeOnChannelIsBusy.Continue);
        }
    }
}
