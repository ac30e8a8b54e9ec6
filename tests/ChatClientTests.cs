/*
 * Starts alice's chat client against a GateServer with its own room-store directory, then pumps
 * the Windows Forms message loop until the room's user list fills and checks which users are
 * marked online. Settings builds the configuration handed to Program.Start. WaitFor and Users are
 * also used by ChatWindowTests. Dispose disposes the server and then deletes the store directory.
 */
using System;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using _CUSTOM_CONTROLS;
using _CUSTOM_CONTROLS._ChatListBox;
using ESFramework.Passive;
using SelSayChat;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The chat client against a server engine behind the licence gate; the forms run under Xvfb.
    /// </summary>
    public class ChatClientTests : IDisposable
    {
        /// <summary>
        /// xUnit creates a new instance of the class for each test, so each test gets its own
        /// server and its own store directory.
        /// </summary>
        private readonly GateServer server = new GateServer();
        /// <summary>
        /// The GUID in "N" format is 32 hex digits with no dashes, so parallel or repeated runs
        /// never share room data.
        /// </summary>
        private readonly string store = Path.Combine(Path.GetTempPath(), "roomstore-" + Guid.NewGuid().ToString("N"));

        public void Dispose()
        {
            this.server.Dispose();
            // The check is needed because Directory.Delete throws when the directory was never
            // created.
            if (Directory.Exists(this.store))
            {
                Directory.Delete(this.store, true);
            }
        }

        /// <summary>
        /// Points the client at the loopback address and the GateServer's port, in room 1 owned by
        /// alice, with this test's store directory.
        /// </summary>
        private NameValueCollection Settings(string userName, string userID)
        {
            return new NameValueCollection
            {
                { "ServerIP", "127.0.0.1" }, { "ServerPort", this.server.Port.ToString() }, { "UserID", userID }, { "UserName", userName },
                { "Password", "pw" }, { "Role", "2" }, { "RoomID", "1" }, { "RoomOwner", "alice" }, { "RoomType", "公开" }, { "RoomServiceStore", this.store },
            };
        }

        /// <summary>
        /// Runs up to 250 rounds of DoEvents plus a 20 ms sleep, about 5 seconds. Pumping is needed
        /// because updates queued to the forms' thread only run while this thread processes
        /// messages. The final Assert makes a timeout fail the test instead of returning quietly.
        /// </summary>
        internal static void WaitFor(Func<bool> condition)
        {
            for (int i = 0; i < 250 && !condition(); i++)
            {
                Application.DoEvents();
                Thread.Sleep(20);
            }
            Assert.True(condition());
        }

        /// <summary>
        /// Takes the single User_List on the main form and casts its first child to ChatListBox.
        /// The room's users are the sub items of that box's first item. This throws if there is no
        /// User_List or more than one.
        /// </summary>
        internal static ChatListItem.ChatListSubItemCollection Users(QCMain main)
        {
            return ((ChatListBox)main.Controls.OfType<User_List>().Single().Controls[0]).Items[0].SubItems;
        }

        /// <summary>
        /// Returns the status of the first row with that display name, or null when no row has it.
        /// </summary>
        private static string Status(ChatListItem.ChatListSubItemCollection users, string name)
        {
            for (int i = 0; i < users.Count; i++)
            {
                if (users[i].DisplayName == name)
                {
                    return users[i].Status.ToString();
                }
            }
            return null;
        }

        [Fact]
        public void StartShowsRoomUsersWithOnlineMarked()
        {
            // bob is already logged on before alice's client starts, so the list must show him
            // online right away. Four rows matches the four members the RoomService client seeds
            // into room 1 of an empty store.
            using (TransportConnection bob = this.server.Logon("bob"))
            {
                QCMain main = Program.Start(this.Settings("alice", "1"));
                main.Show();
                WaitFor(() => Users(main).Count == 4);
                ChatListItem.ChatListSubItemCollection users = Users(main);
                Assert.Equal("OnLine", Status(users, "alice"));
                Assert.Equal("OnLine", Status(users, "bob"));
                Assert.Equal("OffLine", Status(users, "carol"));
                Assert.Equal("OffLine", Status(users, "dave"));
                main.Close();
            }
        }
    }
}
