/*
 * Tests the client engine with two users, alice and bob, both logged on to one in-process
 * GateServer: basic requests, kick-out and push-out notices, custom information delivery, queries
 * answered by the receiver, and blob delivery. The constructor logs both users on and sends every
 * information bob receives into a blocking queue. BobReceives reads from that queue with a
 * five-second wait, so each test checks deliveries one at a time, in arrival order. Dispose closes
 * both clients before the server.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Text;
using System.Threading;
using ESFramework;
using ESFramework.Passive;
using ESFramework.Server.UserManagement;
using ESPlus.Application;
using ESPlus.Application.CustomizeInfo;
using Xunit;

namespace Tests
{
    public class ClientEngineTests : IDisposable
    {
        private readonly GateServer server = new GateServer();
        private readonly TransportConnection alice;
        private readonly TransportConnection bob;
        /// <summary>
        /// Thread-safe buffer between bob's receive callback and the test thread. TryTake blocks
        /// until an item arrives or the timeout ends.
        /// </summary>
        private readonly BlockingCollection<Information> bobReceived = new BlockingCollection<Information>();

        public ClientEngineTests()
        {
            this.alice = this.server.Logon("alice");
            this.bob = this.server.Logon("bob");
            this.bob.InformationReceived += this.bobReceived.Add;
        }

        public void Dispose()
        {
            this.alice.Dispose();
            this.bob.Dispose();
            this.server.Dispose();
        }

        private Information BobReceives()
        {
            Information info;
            // The assertion fails the test after 5000 ms, so a lost delivery fails quickly instead
            // of hanging the test.
            Assert.True(this.bobReceived.TryTake(out info, 5000));
            return info;
        }

        [Fact]
        public void BasicRequests()
        {
            Assert.True(this.alice.BasicOutter.Ping() >= 0);
            Assert.True(this.alice.BasicOutter.PingByServer("bob") >= 0);
            Assert.Equal(this.server.Engine.UserManager.GetUserAddress("alice"), this.alice.BasicOutter.GetMyIPE());
            Assert.Equal(this.server.Engine.UserManager.GetUserAddress("bob"), this.alice.BasicOutter.GetUserIPE("bob"));
            Assert.Null(this.alice.BasicOutter.GetUserIPE("carol"));
            // The online list is sorted before the comparison, so the assertion does not depend on
            // the order the server returns.
            Assert.Equal(new[] { "alice", "bob" }, this.alice.BasicOutter.GetAllOnlineUsers().OrderBy(u => u));
            Assert.True(this.alice.BasicOutter.IsUserOnline("bob"));
            Assert.False(this.alice.BasicOutter.IsUserOnline("carol"));
        }

        [Fact]
        public void KickedOutAndPushedOutReachTheApplication()
        {
            ManualResetEventSlim kicked = new ManualResetEventSlim();
            this.bob.BeingKickedOut += kicked.Set;
            this.alice.BasicOutter.KickOut("bob");
            Assert.True(kicked.Wait(5000));

            // With ReplaceOld, a second logon as alice replaces the first connection, which should
            // then raise BeingPushedOut. The handler is attached before the relogon so the notice
            // cannot be missed.
            this.server.Engine.UserManager.RelogonMode = RelogonMode.ReplaceOld;
            ManualResetEventSlim pushed = new ManualResetEventSlim();
            this.alice.BeingPushedOut += pushed.Set;
            TransportConnection again = this.server.Logon("alice");
            Assert.True(pushed.Wait(5000));
            // Dispose releases only the fixture's fields, so the extra connection is closed here.
            again.Dispose();
        }

        [Fact]
        public void InformationSentCertainlyAndTransferred()
        {
            this.alice.CustomizeOutter.Send("bob", 7, Encoding.UTF8.GetBytes("send"));
            Information sent = this.BobReceives();
            Assert.Equal("alice", sent.FromUserID);
            Assert.Equal(7, sent.InformationType);
            Assert.Equal("send", Encoding.UTF8.GetString(sent.Content));

            this.alice.CustomizeOutter.SendCertainly("bob", 8, new byte[] { 8 });
            Assert.Equal(8, this.BobReceives().InformationType);

            this.alice.CustomizeOutter.TransferByServer("bob", 9, new byte[] { 9 });
            Assert.Equal(new byte[] { 9 }, this.BobReceives().Content);
        }

        [Fact]
        public void QueriesAnsweredByTheReceiver()
        {
            // Type 1 is answered with the sender's ID plus "?", and any other type throws on bob's
            // side.
            this.bob.QueryHandler = info => info.InformationType == 1 ? Encoding.UTF8.GetBytes(info.FromUserID + "?") : throw new InvalidOperationException();

            Assert.Equal("alice?", Encoding.UTF8.GetString(this.alice.CustomizeOutter.Query("bob", 1, null)));
            // The exception bob's handler throws for type 2 reaches alice as a HandingException.
            Assert.Throws<HandingException>(() => this.alice.CustomizeOutter.Query("bob", 2, null));

            BlockingCollection<Tuple<Exception, byte[], object>> answers = new BlockingCollection<Tuple<Exception, byte[], object>>();
            // The callback overload passes error, content and the caller's tag. The test expects a
            // null error and the tag returned unchanged.
            this.alice.CustomizeOutter.Query("bob", 1, null, (error, content, tag) => answers.Add(Tuple.Create(error, content, tag)), "tag");
            Tuple<Exception, byte[], object> answer;
            Assert.True(answers.TryTake(out answer, 5000));
            Assert.Null(answer.Item1);
            Assert.Equal("alice?", Encoding.UTF8.GetString(answer.Item2));
            Assert.Equal("tag", answer.Item3);
        }

        [Fact]
        public void BlobArrivesWhole()
        {
            byte[] blob = Enumerable.Range(0, 2500).Select(i => (byte)i).ToArray();
            // The 2500-byte blob is more than twice the 1024 given as the last argument. Bob must
            // still get a single information with identical bytes.
            this.alice.CustomizeOutter.SendBlob("bob", 3, blob, 1024);
            Information info = this.BobReceives();
            Assert.Equal(3, info.InformationType);
            Assert.Equal(blob, info.Content);
        }
    }
}
