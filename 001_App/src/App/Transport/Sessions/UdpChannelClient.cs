using System;
using System.Net;
using ESFramework;
using Gateways;
using E21Ei1QPMW5fRE6WOY;
using Transport;
using MiLe3ot4o5WyLoW3itW;

namespace App.Transport.Sessions
{
     class UdpChannelClient : i.UdpChannelBase, ChannelSender, EngineDisposedArgs, IDisposable, IEnhancedUdpTransport, IUdpClientHost
    {
          public UdpChannelClient()
        {
            this.cwi7fvsVS = true;
        }

          public bool ChannelIsBusy(IPEndPoint remote)
        {
            // Before the enhanced client exists, no remote counts as busy.
            if (this.EnhancedUdpClient == null)
            {
                return false;
            }
            return this.EnhancedUdpClient.ChannelIsBusy(remote);
        }

          protected override UdpTransport.UdpSocketChannel BindUdpClient()
        {
            // The socket is bound to a specific address only when IPAddress is set.
            if (this.IPAddress == null)
            {
                return new UdpTransport.UdpSocketChannel(this.mpyq0JyoQ);
            }
            return new UdpTransport.UdpSocketChannel(this.IPAddress, this.mpyq0JyoQ);
        }

          /// <summary>
          /// Returns false only when the remote is busy and actionType is Discard. Otherwise it
          /// sends and returns true, which does not confirm delivery.
          /// </summary>
          public bool SendMessageToClient(IPEndPoint remote, Protocol2.Message msg, ActionTypeOnChannelIsBusy actionType)
        {
            if (this.ChannelIsBusy(remote) && actionType == ActionTypeOnChannelIsBusy.Discard)
            {
                return false;
            }
            this.SendMessage(msg, remote);
            return true;
        }

          /// <summary>
          /// Same busy and Discard rule as SendMessageToClient, but it goes through PostMessage.
          /// </summary>
          public bool PostMessageToClient(IPEndPoint remote, Protocol2.Message msg, ActionTypeOnChannelIsBusy actionType)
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
