/*
 * Tests P2P channels between two clients of a GateServer, plus the retransmission of a
 * ReliableUdpClient against a raw UDP socket. The constructor waits until the server has recorded
 * a P2P address for both users. It then records each side's channel opened and closed events as
 * strings such as "alice opened bob". NextEvents takes a given number of events with a five-second
 * wait each and sorts them, so the order between the two sides does not matter. Bob's received
 * information is queued separately.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using App.Packets;
using ESFramework;
using ESFramework.Engine.Udp.EnhancedP2P;
using ESFramework.Passive;
using ESPlus.Application;
using ESPlus.Application.CustomizeInfo;
using ESPlus.Application.P2PSession.Passive;
using FrameKinds;
using Networking;
using UdpTransport;
using Xunit;

namespace Tests
{
    public class P2PTests : IDisposable
    {
        private readonly GateServer server = new GateServer();
        private readonly TransportConnection alice;
        private readonly TransportConnection bob;
        private readonly BlockingCollection<string> events = new BlockingCollection<string>();
        private readonly BlockingCollection<Information> bobReceived = new BlockingCollection<Information>();

        public P2PTests()
        {
            this.alice = this.server.Logon("alice");
            this.bob = this.server.Logon("bob");
            foreach (string user in new[] { "alice", "bob" })
            {
                // Waits at most 100 × 20 ms per user for a P2P address. Tests that open a channel
                // need both addresses.
                for (int i = 0; i < 100 && this.server.Engine.UserManager.GetUserData(user).P2PAddress == null; i++)
                {
                    Thread.Sleep(20);
                }
            }
            this.Watch("alice", this.alice);
            this.Watch("bob", this.bob);
            this.bob.InformationReceived += this.bobReceived.Add;
        }

        private void Watch(string name, TransportConnection client)
        {
            client.P2PController.GetTransceiverForApi().P2PChannelOpened += state => this.events.Add(name + " opened " + state.DestUserID);
            client.P2PController.GetTransceiverForApi().P2PChannelClosed += state => this.events.Add(name + " closed " + state.DestUserID);
        }

        private string[] NextEvents(int count)
        {
            string[] taken = new string[count];
            for (int i = 0; i < count; i++)
            {
                Assert.True(this.events.TryTake(out taken[i], 5000));
            }
            return taken.OrderBy(e => e).ToArray();
        }

        public void Dispose()
        {
            this.alice.Dispose();
            this.bob.Dispose();
            this.server.Dispose();
        }

        [Fact]
        public void ProbeOpensChannelOnBothSidesAndCarriesInformation()
        {
            this.alice.P2PConnect("bob");
            // Opening the channel from alice must raise the opened event on both sides.
            Assert.Equal(new[] { "alice opened bob", "bob opened alice" }, this.NextEvents(2));
            Assert.True(this.alice.BasicOutter.PingByP2PChannel("bob") >= 0);

            // With the server gone, the following send can only arrive over the P2P channel.
            this.server.Dispose();
            this.alice.CustomizeOutter.Send("bob", 5, new byte[] { 5 }, false, ActionTypeOnChannelIsBusy.Continue, ChannelMode.ByP2PChannel);
            Information info;
            Assert.True(this.bobReceived.TryTake(out info, 5000));
            Assert.Equal(5, info.InformationType);
            // The count of two matches the ping and the one information sent over the channel.
            Assert.Equal(2, this.alice.P2PController.GetP2PChannelState("bob").SentCount);
        }

        [Fact]
        public void WithoutChannelNothingGoesByP2P()
        {
            // With no channel open, a P2P ping throws, and a P2P-only send returns false instead
            // of falling back to the server.
            Assert.Throws<InvalidOperationException>(() => this.alice.BasicOutter.PingByP2PChannel("bob"));
            Assert.False(this.alice.CustomizeOutter.Send("bob", 5, new byte[] { 5 }, false, ActionTypeOnChannelIsBusy.Continue, ChannelMode.ByP2PChannel));
            Information info;
            // The short 500 ms wait only confirms that nothing arrived.
            Assert.False(this.bobReceived.TryTake(out info, 500));
        }

        [Fact]
        public void ClosingRaisesClosedOnBothSides()
        {
            this.alice.P2PController.P2PConnect("bob");
            // Consumes the two opened events so that only the close events remain to be checked.
            this.NextEvents(2);

            this.alice.P2PController.GetTransceiverForApi().CloseChannel("bob");
            Assert.Equal(new[] { "alice closed bob", "bob closed alice" }, this.NextEvents(2));
            // After the close, bob must no longer list a channel to alice.
            Assert.False(this.bob.P2PController.IsP2PChannelExist("alice"));
        }

        [Fact]
        public void LostDatagramIsSentAgainUntilAcknowledged()
        {
            // The plain UdpClient acts as a peer that does not acknowledge at first, which forces
            // the reliable client to send the datagram again.
            using (UdpClient peer = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
            using (UdpSocketChannel socket = new UdpSocketChannel(IPAddress.Loopback, 0))
            using (ReliableUdpClient reliable = new ReliableUdpClient(socket))
            {
                socket.Start();
                IPEndPoint peerAddress = (IPEndPoint)peer.Client.LocalEndPoint;
                // Receive is given a timeout, so a missing datagram throws instead of blocking the
                // test.
                peer.Client.ReceiveTimeout = 2000;
                reliable.Send(new byte[] { 1, 2, 3 }, peerAddress);

                IPEndPoint from = null;
                // As in PacketTests, the packet body starts after a four-byte prefix.
                EncodedPacketBody first = EncodedPacketBody.Parse(peer.Receive(ref from), 4);
                // A second arrival with the same gram ID and body is a resend of the same
                // datagram.
                EncodedPacketBody again = EncodedPacketBody.Parse(peer.Receive(ref from), 4);
                Assert.Equal(first.GetGramId(), again.GetGramId());
                Assert.Equal(new byte[] { 1, 2, 3 }, again.GetBodyBytes());

                // An empty Ack frame that carries the received gram ID acknowledges the datagram.
                byte[] ack = ProtocolPacket.CreateDataMessage(first.GetGramId(), new byte[0], 0, 0, FrameKind.Ack).ToStream();
                peer.Send(ack, ack.Length, from);
                // Waits briefly and then drains any resends already in flight before the
                // acknowledgement took effect.
                Thread.Sleep(200);
                while (peer.Available > 0)
                {
                    peer.Receive(ref from);
                }
                peer.Client.ReceiveTimeout = 1000;
                // No datagram within one second makes Receive time out with a SocketException,
                // which shows the resending stopped.
                Assert.Throws<SocketException>(() => peer.Receive(ref from));
            }
        }
    }
}
