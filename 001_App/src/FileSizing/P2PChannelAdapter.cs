/*
 * Picks the block size for sending a file to a user from the state of the P2P channel to that
 * user. It uses 2048 when there is no channel or any exception occurs, 40960 over TCP, and the UDP
 * session's available buffer size less 120 over UDP. The second argument is 0 in every case.
 */
using System;
using ESPlus.Application.P2PSession.Passive;
using ESPlus.FileTransceiver;

namespace FileSizing
{
    internal class P2PChannelAdapter : IFileParasProvider
    {
        private IP2PController p2pController;

        public P2PChannelAdapter(IP2PController controller)
        {
            p2pController = controller;
        }

        #region IFileParasProvider Members

        public ESPlus.FileTransceiver.SendingFileParas CreateSendingParas(string toUserID)
        {
            try
            {
                P2PChannelState channelState = p2pController.GetP2PChannelState(toUserID);
                if (channelState == null)
                {
                    return new ESPlus.FileTransceiver.SendingFileParas(2048, 0);
                }

                if (channelState.ProtocolType == ESFramework.Core.ProtocolType.UDP)
                {
                    // Casts to the concrete controller to reach the UDP client; any other
                    // IP2PController implementation throws here, and the catch falls back to 2048.
                    UdpSessionState session = ((P2PControllerImpl)p2pController).GetTransceiverForApi().GetEnhancedUdpClient().GetUdpSessionState(channelState.DestIPE.IPEndPoint);

                    // 120 bytes are held back from the available buffer; for example, 1400
                    // available gives blocks of 1280.
                    return new ESPlus.FileTransceiver.SendingFileParas(session.GetAvailableBufferSize()-120, 0);
                }

                return new ESPlus.FileTransceiver.SendingFileParas(40960, 0);//tcp
            }
            catch (Exception)
            {
                return new ESPlus.FileTransceiver.SendingFileParas(2048, 0); 
            }
            
        }

        #endregion
    }
}
