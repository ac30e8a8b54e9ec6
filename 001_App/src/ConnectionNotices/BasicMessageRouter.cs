/*
 * Answers basic control messages: a ping from the server or over a P2P channel gets a PingAck sent
 * back through the channel, and push-out or kick-out notices become events on the room client. The
 * type table, helper, channel and notifier all come from setters and are used without checks, so
 * they must be set before the first message arrives. Every path returns null, so the caller never
 * gets a reply message to send.
 */
using System;
using ESFramework;
using ESPlus.Application.Basic;
using App.Contracts;
using Protocol;
using MessageDispatch;
using Envelopes;
using Room;
using Serialization.Bodies;

namespace ConnectionNotices
{
    internal class BasicMessageRouter : IMessageHandler
    {
        private IChannel messageTransceiver;
        private RoomClient notifier;
        private BasicMessageTypeRoom messageTypeRoom = null;
        private FileMessageHelper messageHelper = null;

        public BasicMessageRouter()
        {
        }

        public BasicMessageTypeRoom GetMessageTypes()
        {
            return this.messageTypeRoom;
        }

        public void SetMessageTypes(BasicMessageTypeRoom value)
        {
            this.messageTypeRoom = value;
        }

        public void SetHelper(FileMessageHelper value)
        {
            this.messageHelper = value;
        }

        public void SetTransceiver(IChannel value)
        {
            this.messageTransceiver = value;
        }

        internal void SetNotifier(RoomClient value)
        {
            this.notifier = value;
        }

        #region IMessageHandler Members

        public bool CanProcess(int messageType)
        {
            // Claims every type in the table, so a listed type that ProcessMessage does not test
            // is accepted and then dropped by the final return null.
            return this.messageTypeRoom.Contains(messageType);

        }

        public Message ProcessMessage(Message msg)
        {
            if (msg.Header.MessageType == this.messageTypeRoom.PingByServer)
            {
                // The ack reuses a copy of the incoming header with only the type changed, so its
                // user fields mirror the ping while the original header stays untouched. The ack
                // has a null body and is sent here directly rather than returned.
                ResponseContext header = this.messageHelper.CloneEnvelope(msg.Header);
                header.MessageType = this.messageTypeRoom.PingAck;
                Message pingAck = this.messageHelper.Serialize<IRequestMarker>(header, null);
                this.messageTransceiver.SendMessage(pingAck, true, ActionTypeOnChannelIsBusy.Continue);

                return null;
            }

            // Handled exactly like a server ping: both ping kinds are answered with the same
            // PingAck type.
            if (msg.Header.MessageType == this.messageTypeRoom.PingByP2PChannel)
            {
                ResponseContext header = this.messageHelper.CloneEnvelope(msg.Header);
                header.MessageType = this.messageTypeRoom.PingAck;
                Message pingAck = this.messageHelper.Serialize<IRequestMarker>(header, null);
                this.messageTransceiver.SendMessage(pingAck, true, ActionTypeOnChannelIsBusy.Continue);

                return null;
            }

            if (msg.Header.MessageType == this.messageTypeRoom.BeingPushedOutNotify)
            {
                this.notifier.RaisePushedOut();
                return null;
            }

            if (msg.Header.MessageType == this.messageTypeRoom.BeingKickedOutNotify)
            {
                this.notifier.RaiseKickedOut();
                return null;
            }

            return null;
        }

        #endregion
    }
}
