/*
 * Exercises ServerEngine over loopback sockets through TestClient: logon outcomes, the three
 * relogon modes, heartbeat echo and timeout, relaying between users, kick-out, disconnect events,
 * a started engine that does not listen, and the cap on trial connections. Each test gets a fresh
 * engine on port 0, sets any handler or mode before Initialize, and then connects clients. Clients
 * are handed to the engine directly rather than dialled. Dispose closes every client the test
 * opened and then the engine.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using ESFramework;
using ESFramework.Server;
using ESFramework.Server.UserManagement;
using ESPlus.Application.Basic;
using ESPlus.Application.Basic.Server;
using Protocol;
using Xunit;

namespace Tests
{
    public class ServerEngineTests : IDisposable
    {
        private readonly ServerEngine engine = new ServerEngine(0);
        /// <summary>
        /// Every client made through Connect, kept so that Dispose can close them even when an
        /// assertion fails partway.
        /// </summary>
        private readonly List<TestClient> clients = new List<TestClient>();

        private BasicMessageTypeRoom Types
        {
            get { return TestClient.Types; }
        }

        /// <summary>
        /// With logon true, sends the default password and then polls up to 100 times at 20 ms,
        /// about two seconds, until the user manager maps userID to this client's address. The
        /// tests then read that mapping without assuming it was recorded by the time the logon
        /// reply arrived.
        /// </summary>
        private TestClient Connect(string userID, bool logon = true)
        {
            TestClient client = new TestClient(this.engine, userID);
            this.clients.Add(client);
            if (logon)
            {
                Assert.Equal(LogonResult.Succeed, client.Logon());
                for (int i = 0; i < 100 && !client.Address.Equals(this.engine.UserManager.GetUserAddress(userID)); i++)
                {
                    Thread.Sleep(20);
                }
            }
            return client;
        }

        public void Dispose()
        {
            this.clients.ForEach(c => c.Dispose());
            this.engine.Dispose();
        }

        /// <summary>
        /// Accepts only the password "right" and returns "data of " plus the user ID as user data,
        /// so a test can check that the reply carries it.
        /// </summary>
        private sealed class PasswordHandler : IBasicHandler
        {
            public bool VerifyUser(string systemToken, string userID, string password, out string userData)
            {
                userData = "data of " + userID;
                return password == "right";
            }
        }

        [Fact]
        public void LogonResults()
        {
            // The handler must be set before Initialize. Both clients connect without logging on
            // because Connect's default password "pw" would fail here.
            this.engine.BasicController.BasicHandler = new PasswordHandler();
            this.engine.Initialize();
            TestClient alice = this.Connect("alice", false);
            TestClient bob = this.Connect("bob", false);
            Assert.Equal(LogonResult.Succeed, bob.Logon("right"));

            Assert.Equal(LogonResult.Failed, alice.Logon("wrong"));
            // The second argument is sent as the authorized user type, and a value that does not
            // match gets VersionMismatched even with the right password.
            Assert.Equal(LogonResult.VersionMismatched, alice.Logon("right", "0.0.0.0"));
            // A message from a client that is not logged on must not reach bob, and must not put
            // alice in the online list.
            alice.Send(123, new QueryOnlineContract("not logged on"), "bob");
            Assert.Null(bob.Receive(500));
            Assert.False(this.engine.UserManager.IsUserOnLine("alice"));
            Assert.Equal(new[] { "bob" }, this.engine.UserManager.GetOnlineUserList());
            // Logs on by hand to read the whole ResLogonContract, not only its result, so the
            // handler's user data can be checked.
            alice.Send(Types.Logon, new ReqLogonContract("right", "alice", ClientContext.Instance.AuthorizedUserType));
            ResLogonContract res = alice.Reply<ResLogonContract>();
            Assert.Equal(LogonResult.Succeed, res.LogonResult);
            Assert.Equal("data of alice", res.UserData);
        }

        [Fact]
        public void RefusedRelogonAnswersHadLoggedOn()
        {
            this.engine.UserManager.RelogonMode = RelogonMode.Refused;
            this.engine.Initialize();
            TestClient first = this.Connect("alice");
            // The second connection for "alice" is not logged on yet, so its refused attempt can
            // be checked on its own.
            TestClient second = this.Connect("alice", false);

            Assert.Equal(LogonResult.HadLoggedOn, second.Logon());
            Assert.Equal(first.Address, this.engine.UserManager.GetUserAddress("alice"));
        }

        [Fact]
        public void ReplacingRelogonPushesOutOldConnection()
        {
            this.engine.UserManager.RelogonMode = RelogonMode.ReplaceOld;
            this.engine.Initialize();
            TestClient first = this.Connect("alice");
            TestClient second = this.Connect("alice");

            Assert.Equal(Types.BeingPushedOutNotify, first.Receive().Header.MessageType);
            Assert.Equal(second.Address, this.engine.UserManager.GetUserAddress("alice"));
            // After being pushed out, the old connection gets no answer to a GetMyIPE request
            // within a second. The cast makes the body a null object.
            first.Send(Types.GetMyIPE, (object)null);
            Assert.Null(first.Receive(1000));
        }

        [Fact]
        public void IgnoredRelogonClosesNewConnection()
        {
            // No RelogonMode is set, so this uses the engine's default. The second logon is
            // answered Succeed, but its connection is then closed and the address stays with the
            // first.
            this.engine.Initialize();
            TestClient first = this.Connect("alice");
            TestClient second = this.Connect("alice", false);

            Assert.Equal(LogonResult.Succeed, second.Logon());
            Assert.True(second.IsClosed());
            Assert.Equal(first.Address, this.engine.UserManager.GetUserAddress("alice"));
        }

        [Fact]
        public void HeartBeatIsEchoed()
        {
            this.engine.Initialize();
            TestClient alice = this.Connect("alice");
            // The heartbeat is built by hand to give it message ID 77. The echo must keep the same
            // type and ID.
            Message beat = TestClient.Formatter.Serialize<object>("alice", Types.HeartBeat, null, TestClient.ServerID, 77);

            alice.Send(beat);
            Message echo = alice.Receive();
            Assert.Equal(Types.HeartBeat, echo.Header.MessageType);
            Assert.Equal(77, echo.Header.MessageID);
        }

        [Fact]
        public void HeartBeatTimeoutDisconnects()
        {
            // With a survive span of 1 and no heartbeats sent, seven seconds of silence must be
            // enough for the engine to drop the connection. IsClosed then waits up to three more
            // seconds.
            this.engine.UserManager.SetHeartBeatSurviveSpan(1);
            this.engine.Initialize();
            TestClient alice = this.Connect("alice");

            Thread.Sleep(7000);
            Assert.True(alice.IsClosed());
            Assert.False(this.engine.UserManager.IsUserOnLine("alice"));
        }

        [Fact]
        public void MessageToAnotherUserIsRelayed()
        {
            this.engine.Initialize();
            TestClient alice = this.Connect("alice");
            TestClient bob = this.Connect("bob");

            alice.Send(123, new QueryOnlineContract("hello"), "bob");
            Message relayed = bob.Receive();
            Assert.Equal(123, relayed.Header.MessageType);
            // The relayed header keeps the sender's ID as UserID, so bob can tell who sent it.
            Assert.Equal("alice", relayed.Header.UserID);
            Assert.Equal("hello", TestClient.Formatter.DeserializeBody<QueryOnlineContract>(relayed).UserID);
            // Nothing comes back to alice for a user who is not online.
            alice.Send(123, new QueryOnlineContract("nobody hears"), "carol");
            Assert.Null(alice.Receive(500));
        }

        [Fact]
        public void ServerKickOutNotifiesUser()
        {
            this.engine.Initialize();
            TestClient bob = this.Connect("bob");

            this.engine.BasicController.KickOut("bob");
            Assert.Equal(Types.BeingKickedOutNotify, bob.Receive().Header.MessageType);
        }

        [Fact]
        public void DisconnectRaisedAndCounted()
        {
            this.engine.Initialize();
            List<string> gone = new List<string>();
            // The handler locks the list because the event may be raised on another thread than
            // the test.
            this.engine.UserManager.SomeOneDisconnected += (user, type) => { lock (gone) { gone.Add(user.UserID + ":" + type); } };
            TestClient alice = this.Connect("alice");
            TestClient bob = this.Connect("bob");
            Assert.Equal(2, this.engine.UserManager.UserCount);

            bob.Dispose();
            // Polls up to 50 times at 100 ms, about five seconds, for the disconnect event after
            // bob's socket is closed.
            for (int i = 0; i < 50 && gone.Count == 0; i++)
            {
                Thread.Sleep(100);
            }
            Assert.Equal(1, this.engine.UserManager.UserCount);
            lock (gone)
            {
                Assert.Equal(new[] { "bob:" + DisconnectedType.NetworkInterrupted }, gone);
            }
        }

        [Fact]
        public void LicenceRefusalKeepsListenerClosed()
        {
            // Binding a probe listener to port 0 and stopping it yields a port that was free a
            // moment ago for the engine to use.
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            using (ServerEngine started = new ServerEngine(port))
            {
                started.Initialize();
                started.Start();
                // Even after Start, the engine is expected not to listen on the port, so a TCP
                // connect there is refused.
                Assert.False(started.IsListening);
                Assert.Throws<SocketException>(() => new TcpClient().Connect(IPAddress.Loopback, port));
            }
        }

        [Fact]
        public void TrialCapsConnections()
        {
            this.engine.Initialize();
            // The number of connections allowed is taken to be the current year minus 2004. That
            // many users log on before one more is tried.
            int cap = DateTime.Now.Year - 2004;
            for (int i = 0; i < cap; i++)
            {
                this.Connect("user" + i);
            }
            TestClient over = this.Connect("over", false);

            Assert.True(over.IsClosed());
            // The connection past the cap is closed, while the last client inside the cap can
            // still log on again.
            Assert.Equal(LogonResult.Succeed, this.clients[cap - 1].Logon());
        }
    }
}
