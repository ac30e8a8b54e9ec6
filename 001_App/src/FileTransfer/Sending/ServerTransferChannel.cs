/*
 * Sends file packages over a channel: each package is serialized by the helper into a protocol
 * message carrying the sender id, the configured message type and the destination id, then handed
 * to the channel.
 */
namespace FileTransfer.Sending;

using ESFramework;
using ESPlus.FileTransceiver;
using Serialization.Bodies;

/// <summary>
/// The primary-constructor parameters are copied into the private fields below, and SendPackage
/// reads those fields on each call.
/// </summary>
internal class ServerTransferChannel(string curUserID, int _filePackageMessageType, IChannel _messageTransceiver, FileMessageHelper helper) : PackageSender
{
    public void SendPackage(string destUserID, FilePackage package)
    {
        Protocol.Message message = fileMessageHelper.Serialize<FilePackage>(currentUserID, filePackageMessageType, package, destUserID);
        channel.Send(message, false, ActionTypeOnChannelIsBusy.Continue);
    }
    private string currentUserID = curUserID;
    private int filePackageMessageType = _filePackageMessageType;

    private IChannel channel = _messageTransceiver;

    private FileMessageHelper fileMessageHelper = helper;
}
