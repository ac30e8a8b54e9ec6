/*
 * Server-side file controller that runs the base class handling on each file message. Then, for a
 * transfer request whose destination user is not online, it calls OnUserOffline with that user's
 * ID. Outgoing messages go through the IP2PNetwork given to SetSender. The user manager must be
 * set before a transfer request arrives.
 */
using ESPlus.Application.FileTransfering;
using ESFramework;
using ESFramework.Server;
using ESFramework.Server.UserManagement;
using Protocol;


namespace FileTransfers
{
    internal class ServerFileController : FileControllerBase, IBaseFileController, ESPlus.Application.FileTransfering.Server.IFileController
    {
        private IP2PNetwork messageTransceiver = null;
        private IPlatformUserManager userManager = null;

        public ServerFileController()
        {
        }

        public void SetSender(IP2PNetwork mt)
        {
            this.messageTransceiver = mt;
        }

        public void SetUserManager(IPlatformUserManager manager)
        {
            this.userManager = manager;
        }

        /// <summary>
        /// 发给不在线用户的文件请求：以DestOffline中断发送方的项目.
        /// </summary>
        public override Message ProcessMessage(Message msg)
        {
            // The base handling runs first, so the offline step comes after whatever the base did
            // with the request.
            base.ProcessMessage(msg);
            if (msg.Header.MessageType == this.MessageTypeRoom.FileTransRequest && !this.userManager.IsUserOnLine(msg.Header.DestUserID))
            {
                this.OnUserOffline(msg.Header.DestUserID);
            }
            return null;
        }

        protected override void SendMessage(Message msg)
        {
            this.messageTransceiver.SendMessage(msg, ActionTypeOnChannelIsBusy.Continue);
        }
    }
}
