/*
 * Server-side routing step. A message addressed to an ordinary user is forwarded to that user
 * through the P2P network and yields no reply. A message addressed to the server user goes to the
 * base processor's HandleMessage, and its result is returned.
 */
using ESFramework;
using ESFramework.Server;
using MessageDispatch;
using Protocol;

namespace ServerRouting
{
    internal class ServerUserRouter : PassiveProcessor, IMessageHandler
    {
        private IP2PNetwork messageTransceiver = null;

        public ServerUserRouter()
        {
        }

        public void SetSender(IP2PNetwork mt)
        {
            this.messageTransceiver = mt;
        }

        #region IMessageHandler Members

        public Message ProcessMessage(Message msg)
        {
            if (!NetServer.IsServerUser(msg.Header.DestUserID))
            {
                this.messageTransceiver.SendMessage(msg, msg.Header.DestUserID, ActionTypeOnChannelIsBusy.Continue);
            }
            else
            {
                return base.HandleMessage(msg);
            }
            return null;
        }

        #endregion
    }
}
