/*
 * UDP client that turns on enhanced UDP in its constructor and adds sends aimed at a given
 * endpoint. Both send methods drop a message and return false only when the channel is busy and
 * the action is Discard. Any other action sends even on a busy channel and returns true. When no
 * enhanced client exists, ChannelIsBusy reports false, so nothing counts as busy.
 */
using System;
using System.Net;
using ESFramework;
using Gateways;
using Transport;

namespace App.Transport.Sessions
{
     class UdpChannelClient : UdpChannelBase, ChannelSender, EngineDisposedArgs, IDisposable, IEnhancedUdpTransport, IUdpClientHost
    {
          public UdpChannelClient()
        {
            this.UseEnhancedUdp = true;
        }

          public bool ChannelIsBusy(IPEndPoint remote)
        {
            if (this.EnhancedUdpClient == null)
            {
                return false;
            }
            return this.EnhancedUdpClient.ChannelIsBusy(remote);
        }

          protected override UdpTransport.UdpSocketChannel BindUdpClient()
        {
            // With no IPAddress configured, the socket channel is built from the port alone.
            // Otherwise it is bound to that address and port.
            if (this.IPAddress == null)
            {
                return new UdpTransport.UdpSocketChannel(this.Port);
            }
            return new UdpTransport.UdpSocketChannel(this.IPAddress, this.Port);
        }

          public bool SendMessageToClient(IPEndPoint remote, Protocol.Message msg, ActionTypeOnChannelIsBusy actionType)
        {
            if (this.ChannelIsBusy(remote) && actionType == ActionTypeOnChannelIsBusy.Discard)
            {
                return false;
            }
            this.SendMessage(msg, remote);
            return true;
        }

          public bool PostMessageToClient(IPEndPoint remote, Protocol.Message msg, ActionTypeOnChannelIsBusy actionType)
        {
            if (this.ChannelIsBusy(remote) && actionType == ActionTypeOnChannelIsBusy.Discard)
            {
                return false;
            }
            this.PostMessage(msg, remote);
            return true;
        }
    }
}
