/*
 * Handles incoming custom-information messages on the receiving side. Blob fragments go to a
 * FragmentReassembler and raise InformationReceived only once the block is whole. Requests are
 * answered with the bytes from QueryHandler under the Response type. All other information raises
 * InformationReceived, and the need-ack kind is then answered with an Ack that has no body. Every
 * reply is built on a clone of the incoming envelope with only its message type changed.
 */
using System;
using App.Contracts;
using ESBasic;
using Envelopes;
using Fragments;
using MessageDispatch;
using Protocol;
using Serialization.Bodies;

namespace ESPlus.Application.CustomizeInfo.Passive
{
    /// <summary>
    /// 接收自定义信息：把信息（大块数据由FragmentReassembler拼齐后）交给应用，
    /// 以应用的QueryHandler应答查询，并确认须确认的信息.
    /// </summary>
    internal class CustomizeInfoReceiver : IMessageHandler
    {
        private readonly FragmentReassembler reassembler = new FragmentReassembler();
        private readonly CustomizeMessageTypeRoom room;
        private readonly FileMessageHelper helper;

        public CustomizeInfoReceiver(CustomizeMessageTypeRoom room, FileMessageHelper helper)
        {
            this.room = room;
            this.helper = helper;
        }

        public event CbGeneric<Information> InformationReceived;

        public Func<Information, byte[]> QueryHandler { get; set; }

        /// <summary>
        /// Claims the post, send, need-ack, blob and request types; Ack and Response are not
        /// claimed here.
        /// </summary>
        public bool CanProcess(int messageType)
        {
            return messageType == this.room.InformationByPost || messageType == this.room.InformationBySend || messageType == this.room.InformationNeedAck
                || messageType == this.room.BlobInformation || messageType == this.room.Request;
        }

        public Message ProcessMessage(Message msg)
        {
            ResponseContext header = msg.Header;
            if (header.MessageType == this.room.BlobInformation)
            {
                Information blob = this.reassembler.AddFragment(header.UserID, header.DestUserID, this.helper.DeserializeBody<BlobFragmentContract>(msg));
                if (blob != null)
                {
                    this.InformationReceived?.Invoke(blob);
                }
                // Fragments never produce a reply, whether or not the block is complete.
                return null;
            }

            BinaryInformationContract contract = this.helper.DeserializeBody<BinaryInformationContract>(msg);
            Information information = new Information(header.UserID, header.DestUserID, contract.InformationType, contract.Content);
            ResponseContext replyHeader = this.helper.CloneEnvelope(header);
            if (header.MessageType == this.room.Request)
            {
                replyHeader.MessageType = this.room.Response;
                try
                {
                    // QueryHandler is called here for every request. An exception from it,
                    // including the one from an unset handler, is caught and turned into a reply
                    // with a null body instead of propagating.
                    return this.helper.Serialize(replyHeader, new BinaryInformationContract(contract.InformationType, this.QueryHandler(information)));
                }
                catch (Exception)
                {
                    return this.helper.Serialize<BinaryInformationContract>(replyHeader, null);
                }
            }

            // Raised before the ack is built, so the ack goes back only after all handlers have
            // returned.
            this.InformationReceived?.Invoke(information);
            if (header.MessageType == this.room.InformationNeedAck)
            {
                replyHeader.MessageType = this.room.Ack;
                return this.helper.Serialize<IRequestMarker>(replyHeader, null);
            }
            return null;
        }
    }
}
