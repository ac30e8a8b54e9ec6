/*
 * Checks the text contract format at three levels: MessageReceiver clients talking to a GateServer
 * in NonFormat mode, a client's reaction to a reply that is not a contract, and
 * DatagramValidator's results for one datagram at a time.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using App.Networking;
using App.Transport.Receiving;
using ChannelValidation;
using ESFramework;
using ESPlus.Application.Basic;
using Messaging;
using Serialization.Bodies;
using Xunit;

namespace Tests
{
    public class TextContractTests
    {
        [Fact]
        public void TextClientAndServerExchangeRequestAndReply()
        {
            using (GateServer server = new GateServer(ContractFormatKind.NonFormat))
            using (MessageReceiver alice = new MessageReceiver())
            using (MessageReceiver bob = new MessageReceiver())
            {
                Assert.Equal(LogonResult.Succeed, alice.Initialize("alice", "pw", "127.0.0.1", server.Port));
                Assert.Equal(LogonResult.Succeed, bob.Initialize("bob", "pw", "127.0.0.1", server.Port));
                Assert.True(alice.BasicOutter.IsUserOnline("bob"));
                // Sorted so that the check does not depend on the order the server lists users.
                Assert.Equal(new[] { "alice", "bob" }, bob.BasicOutter.GetAllOnlineUsers().OrderBy(u => u));
            }
        }

        [Fact]
        public void MalformedContractClosesTheSession()
        {
            TcpListener fakeServer = new TcpListener(IPAddress.Loopback, 0);
            fakeServer.Start();
            MessageReceiver client = new MessageReceiver();
            ((IChannel)client).ResponseManager.TimeoutInSecs = 2;
            // Initialize blocks waiting for a logon reply, so it runs on a background thread, and
            // its TimeoutException is swallowed.
            new Thread(() => { try { client.Initialize("alice", "pw", "127.0.0.1", ((IPEndPoint)fakeServer.LocalEndpoint).Port); } catch (TimeoutException) { } }) { IsBackground = true }.Start();
            using (Socket accepted = fakeServer.AcceptSocket())
            {
                byte[] buffer = new byte[4096];
                // Waits for the client's logon bytes before replying with one line that is not a
                // contract.
                Assert.True(accepted.Receive(buffer) > 0);
                accepted.Send(Encoding.UTF8.GetBytes("not a contract\n"));
                accepted.ReceiveTimeout = 5000;
                // The client must close its end within five seconds, which makes Receive return 0.
                // Otherwise the receive timeout throws.
                Assert.Equal(0, accepted.Receive(buffer));
            }
            fakeServer.Stop();
            client.Dispose();
        }

        [Fact]
        public void DatagramValidatorResults()
        {
            ContractDescriptor descriptor = new ContractDescriptor();
            // A 64-byte limit, so the 65-byte datagram below is one byte over.
            DatagramValidator validator = new DatagramValidator(descriptor, 64, "");
            IPEndPoint from = new IPEndPoint(IPAddress.Loopback, 5);

            Assert.Null(validator.ValidateDatagram(from, null));
            Assert.Equal(MessageModel.ParseStatus.MessageTooLong, validator.ValidateDatagram(from, new byte[65]).Status);
            // Three tab-separated fields give WrongContractFormat. Five fields with a non-numeric
            // first one give WrongMessage.
            Assert.Equal(MessageModel.ParseStatus.WrongContractFormat, validator.ValidateDatagram(from, Encoding.UTF8.GetBytes("1\t2\talice\n")).Status);
            Assert.Equal(MessageModel.ParseStatus.WrongMessage, validator.ValidateDatagram(from, Encoding.UTF8.GetBytes("x\t2\talice\tbob\t\n")).Status);

            AddressedMessage parsed = validator.ValidateDatagram(from, descriptor.Serialize("alice", 7, new QueryOnlineContract("carol"), "bob").ToStream());
            // The parsed message takes its source address from the datagram's sender, not from the
            // bytes.
            Assert.Equal(from, parsed.Message.SourceAddress);
            Assert.Equal(7, parsed.Message.Header.MessageType);
            Assert.Equal("bob", parsed.Message.Header.DestUserID);
            Assert.Equal("carol", descriptor.DeserializeBody<QueryOnlineContract>(parsed.Message).UserID);
        }
    }
}
