using ESPlus.Application.FileTransfering;
using ESFramework;
using A5bKJBtQYSLtQrqs7Ly;
using c;


namespace FileTransfers
{
    internal class ServerFileController : Y1Aj9rbLPH3aTGSZsyw.FileControllerBase, IBaseFileController, ESPlus.Application.FileTransfering.Server.IFileController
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
