/*
 * Wraps each outgoing file-transfer package in a protocol message, stamped with the current user
 * as sender and the configured message type, and hands it to the peer-to-peer channel addressed to
 * the destination user. The constructor sets every collaborator that SendPackage uses.
 */
using ESFramework.Server;
using Serialization.Bodies;
using FileTransfer.Sending;

namespace App.FileTransfer
{
    internal class FilePackageSender : PackageSender
    {
        private string currentUserID;
        private FileMessageHelper messageHelper;
        private int filePackageMessageType;
        private IP2PNetwork regularSender = null;
        public FilePackageSender(string curUserID, int _filePackageMessageType, IP2PNetwork _regularSender, FileMessageHelper helper)
        {
            currentUserID = curUserID;
            filePackageMessageType= _filePackageMessageType;
            regularSender = _regularSender;
            messageHelper = helper;
        }

        public void SendPackage(string destUserID, ESPlus.FileTransceiver.FilePackage _package)
        {
            Protocol.Message message = messageHelper.Serialize<ESPlus.FileTransceiver.FilePackage>(currentUserID, filePackageMessageType,
                _package, destUserID);

            // The destination ID goes both into the serialized message and to this send call, and
            // the busy-channel policy passed is Continue.
            regularSender.SendMessage(message, destUserID, ESFramework.ActionTypeOnChannelIsBusy.Continue);
        }
    }
}
