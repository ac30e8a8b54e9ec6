/*
 * Sends files and folders from alice to bob through a GateServer and checks the outcomes: relayed
 * and peer-to-peer delivery, refusal, an unknown receiver, a receive failure, and resuming after
 * the receiver drops. Both clients write their completion and disruption events as strings into
 * one queue, and Next takes them with a ten-second wait. Bob's file-request handler reads the
 * shared savePath field. It refuses while the field is null and accepts into that path otherwise,
 * so each test sets savePath before calling BeginSendFile. Each fixture instance gets its own
 * temporary root, which Dispose deletes.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Threading;
using ESFramework.Passive;
using ESPlus.FileTransceiver;
using Xunit;

namespace Tests
{
    public class FileTransferTests : IDisposable
    {
        private readonly GateServer server = new GateServer();
        private readonly TransportConnection alice;
        private readonly TransportConnection bob;
        /// <summary>
        /// A fresh GUID per instance keeps each test's files apart from the others and from earlier
        /// runs.
        /// </summary>
        private readonly string root = Path.Combine(Path.GetTempPath(), "filetests-" + Guid.NewGuid().ToString("N"));
        private readonly BlockingCollection<string> events = new BlockingCollection<string>();
        /// <summary>
        /// Null makes bob refuse incoming requests, and any other value is the path that accepted
        /// files are saved to.
        /// </summary>
        private string savePath;

        public FileTransferTests()
        {
            Directory.CreateDirectory(this.root);
            this.alice = this.server.Logon("alice");
            this.Watch("alice", this.alice);
            this.bob = this.ConnectBob();
        }

        private TransportConnection ConnectBob()
        {
            TransportConnection client = this.server.Logon("bob");
            this.Watch("bob", client);
            // The handler reads savePath at request time, so a later change affects the next
            // request.
            client.FileOutter.FileRequestReceived += (projectID, sender, name, size, isFolder) =>
            {
                if (this.savePath == null)
                {
                    client.FileOutter.Refuse(projectID);
                }
                else
                {
                    client.FileOutter.Accept(projectID, this.savePath);
                }
            };
            return client;
        }

        private void Watch(string name, TransportConnection client)
        {
            // Each event is recorded with the user's name first, for example "bob completed" or
            // "alice DestRejected", so the tests compare plain strings.
            client.FileOutter.FileTransCompleted += id => this.events.Add(name + " completed");
            client.FileOutter.FileTransDisruptted += (id, type, info) => this.events.Add(name + " " + type);
        }

        private string Next()
        {
            string next;
            Assert.True(this.events.TryTake(out next, 10000));
            return next;
        }

        private string MakeFile(string path, int size)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            byte[] data = new byte[size];
            // The generator is seeded with the size, so files of equal size get identical,
            // repeatable content.
            new Random(size).NextBytes(data);
            File.WriteAllBytes(path, data);
            return path;
        }

        public void Dispose()
        {
            this.alice.Dispose();
            this.bob.Dispose();
            this.server.Dispose();
            // Deletes recursively, because the tests leave nested folders and partial files under
            // the root.
            Directory.Delete(this.root, true);
        }

        private void SendAndAccept(string source, string savePath)
        {
            this.savePath = savePath;
            this.alice.FileOutter.BeginSendFile("bob", source);
            // Sender and receiver complete on different threads, so the two events are sorted
            // before the comparison.
            Assert.Equal(new[] { "alice completed", "bob completed" }, new[] { this.Next(), this.Next() }.OrderBy(e => e));
        }

        [Fact]
        public void FileAndFolderArriveThroughServer()
        {
            string file = this.MakeFile(Path.Combine(this.root, "send", "a.bin"), 100000);
            this.SendAndAccept(file, Path.Combine(this.root, "got.bin"));
            Assert.Equal(File.ReadAllBytes(file), File.ReadAllBytes(Path.Combine(this.root, "got.bin")));

            string folder = Path.Combine(this.root, "tree");
            this.MakeFile(Path.Combine(folder, "one.txt"), 10);
            this.MakeFile(Path.Combine(folder, "sub", "deep", "two.bin"), 5000);
            Directory.CreateDirectory(Path.Combine(folder, "empty"));
            string received = Path.Combine(this.root, "recv");
            // The trailing backslash is part of the save path handed to the receiver.
            this.SendAndAccept(folder, received + "\\");

            // The receiver appends the hidden separator literal to the save path, so the tree lands below it.
            string landed = Path.Combine(received, "XAA=");
            // Paths are cut down to the part after the landing folder, so entries begin with a
            // separator. The empty folder must also appear, which shows that empty directories are
            // sent too.
            Assert.Equal(new[] { "/empty", "/sub", "/sub/deep" }, Directory.GetDirectories(landed, "*", SearchOption.AllDirectories).Select(d => d.Substring(landed.Length)).OrderBy(d => d));
            Assert.Equal(File.ReadAllBytes(Path.Combine(folder, "sub", "deep", "two.bin")), File.ReadAllBytes(Path.Combine(landed, "sub", "deep", "two.bin")));
            Assert.Equal(File.ReadAllBytes(Path.Combine(folder, "one.txt")), File.ReadAllBytes(Path.Combine(landed, "one.txt")));

            // A file where a subfolder must go stops the receiver: it reports a failure, not completion.
            string blocked = Path.Combine(this.root, "blocked");
            // A one-byte file is placed where the "sub" directory must be created, so the receiver
            // cannot build the tree.
            this.MakeFile(Path.Combine(blocked, "XAA=", "sub"), 1);
            this.savePath = blocked + "\\";
            this.alice.FileOutter.BeginSendFile("bob", folder);
            string bobEvent = this.Next();
            // Alice's event may come first. In that case the next event is read, so that bob's
            // event is the one checked.
            Assert.Equal("bob " + FileTransDisrupttedType.ReceiveFailed, bobEvent.StartsWith("alice") ? this.Next() : bobEvent);
        }

        [Fact]
        public void FileArrivesOverP2PChannel()
        {
            ManualResetEventSlim opened = new ManualResetEventSlim();
            this.alice.P2PController.GetTransceiverForApi().P2PChannelOpened += state => opened.Set();
            // Waits at most 100 × 20 ms, about two seconds, for the server to record bob's P2P
            // address, because the connect needs it.
            for (int i = 0; i < 100 && this.server.Engine.UserManager.GetUserData("bob").P2PAddress == null; i++)
            {
                Thread.Sleep(20);
            }
            this.alice.P2PConnect("bob");
            Assert.True(opened.Wait(5000));

            string file = this.MakeFile(Path.Combine(this.root, "p2p.bin"), 50000);
            this.SendAndAccept(file, Path.Combine(this.root, "p2p-got.bin"));
            Assert.Equal(File.ReadAllBytes(file), File.ReadAllBytes(Path.Combine(this.root, "p2p-got.bin")));
            // 50000 / 8072 is integer division and gives 6. The channel must have sent at least
            // that many times, which shows the file used the P2P channel.
            Assert.True(this.alice.P2PController.GetP2PChannelState("bob").SentCount >= 50000 / 8072);
        }

        [Fact]
        public void RefusedOrOfflineReceiverEndsSendersProject()
        {
            string projectID = this.alice.FileOutter.BeginSendFile("bob", this.MakeFile(Path.Combine(this.root, "no.bin"), 10));
            Assert.Equal("alice " + FileTransDisrupttedType.DestRejected, this.Next());
            // After a rejection, the sender's transfer manager must no longer hold the project.
            Assert.Null(((ESPlus.Application.FileTransfering.Passive.ClientFileController)this.alice.FileOutter).TransferManager.GetProject(projectID));

            // No user named "nobody" is logged on, so the sender gets DestOffline instead of a
            // request being delivered.
            this.alice.FileOutter.BeginSendFile("nobody", this.MakeFile(Path.Combine(this.root, "none.bin"), 10));
            Assert.Equal("alice " + FileTransDisrupttedType.DestOffline, this.Next());
        }

        [Fact]
        public void ReceiverOfflineDisruptsAndTransferResumes()
        {
            // A 16 MiB file keeps the transfer running long enough for bob to drop partway
            // through.
            string file = this.MakeFile(Path.Combine(this.root, "big.bin"), 16 * 1024 * 1024);
            string savePath = Path.Combine(this.root, "big-got.bin");
            this.savePath = savePath;
            int progressed = 0;
            this.bob.FileOutter.FileTransProgress += (projectID, total, received) =>
            {
                // Interlocked.Increment lets only the first progress callback trigger the drop,
                // even if callbacks overlap. The dispose runs on a pool thread, not inside the
                // event handler.
                if (Interlocked.Increment(ref progressed) == 1)
                {
                    ThreadPool.QueueUserWorkItem(state => this.bob.Dispose());
                }
            };
            this.alice.FileOutter.BeginSendFile("bob", file);

            Assert.Equal(new[] { "alice " + FileTransDisrupttedType.DestOffline, "bob " + FileTransDisrupttedType.SelfOffline }, new[] { this.Next(), this.Next() }.OrderBy(e => e));
            // The partial data sits in the save path plus ".tmp". Its length must lie strictly
            // between empty and complete.
            long stoppedAt = new FileInfo(savePath + ".tmp").Length;
            Assert.InRange(stoppedAt, 1, 16 * 1024 * 1024 - 1);

            // ConnectBob attaches the accept handler to the new connection. savePath is still set,
            // so the resend is accepted into the same path.
            TransportConnection bobAgain = this.ConnectBob();
            ulong firstProgress = 0;
            bobAgain.FileOutter.FileTransProgress += (projectID, total, received) => { if (firstProgress == 0) { firstProgress = received; } };
            this.SendAndAccept(file, savePath);
            // The first progress after reconnecting is already past the bytes saved before the
            // drop, which shows the transfer resumed instead of starting over.
            Assert.True(firstProgress > (ulong)stoppedAt);
            Assert.Equal(File.ReadAllBytes(file), File.ReadAllBytes(savePath));
            bobAgain.Dispose();
        }
    }
}
