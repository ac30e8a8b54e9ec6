/*
 * Drives the chat client's forms end to end. Alice's main form is started through Program.Start
 * against a GateServer, while bob, logged on through a TransportConnection, queues everything he
 * receives. The helpers find controls by walking the control tree and call protected OnX methods
 * through reflection to fake mouse and key input. Menu and tool-strip items are clicked by their
 * text. A Windows Forms timer closes message boxes as they appear and keeps their strings, so
 * tests never block on a modal box and can assert on what it said.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Windows.Forms;
using _CUSTOM_CONTROLS;
using _CUSTOM_CONTROLS._ChatListBox;
using CCWin.SkinControl;
using ESBasic.Helpers;
using ESBasic.Widget;
using ESFramework.Demos.Client;
using ESFramework.Demos.Core;
using ESFramework.Passive;
using ESPlus.Application;
using SelSayChat;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Alice uses the chat client's forms; bob is a client of the client API. Both log on to a server
    /// engine behind the licence gate.
    /// </summary>
    public class ChatWindowTests : IDisposable
    {
        private readonly GateServer server = new GateServer();
        private readonly string store = Path.Combine(Path.GetTempPath(), "roomstore-" + Guid.NewGuid().ToString("N"));
        private readonly TransportConnection bob;
        private readonly BlockingCollection<Information> bobReceived = new BlockingCollection<Information>();
        private readonly List<string> messageBoxes = new List<string>();
        /// <summary>
        /// This is the Windows Forms timer, and its Tick runs on the UI thread. A modal message box
        /// pumps messages of its own, so the timer still fires while such a box is waiting.
        /// </summary>
        private readonly Timer messageBoxCloser = new Timer { Interval = 100 };
        private QCMain main;

        public ChatWindowTests()
        {
            // Removes alice's local database left by an earlier test. File.Delete does nothing
            // when the file is missing.
            File.Delete(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "SelSay_alice.db"));
            this.bob = this.server.Logon("bob");
            // Queues each Information bob receives, in arrival order, for BobReceives to take.
            this.bob.InformationReceived += this.bobReceived.Add;
            this.messageBoxCloser.Tick += this.CloseMessageBoxes;
            this.messageBoxCloser.Start();
        }

        public void Dispose()
        {
            this.messageBoxCloser.Stop();
            // The main form is closed first. Then every form still open is disposed, from a copied
            // list because disposing changes Application.OpenForms.
            this.main?.Close();
            foreach (Form form in Application.OpenForms.Cast<Form>().ToList())
            {
                form.Dispose();
            }
            this.bob.Dispose();
            this.server.Dispose();
            if (Directory.Exists(this.store))
            {
                Directory.Delete(this.store, true);
            }
        }

        /// <summary>
        /// Closes each message box, keeping the strings it holds.
        /// </summary>
        private void CloseMessageBoxes(object sender, EventArgs e)
        {
            // Message boxes are found by type name. The list is copied first because Close removes
            // each box from OpenForms.
            foreach (Form box in Application.OpenForms.Cast<Form>().Where(f => f.GetType().Name.Contains("MessageBox")).ToList())
            {
                // Adds every private string field of the box, nulls included, which is why the
                // assertions filter out null.
                this.messageBoxes.AddRange(box.GetType().GetFields(BindingFlags.Instance | BindingFlags.NonPublic).Where(f => f.FieldType == typeof(string)).Select(f => (string)f.GetValue(box)));
                box.Close();
            }
        }

        private void Start(string role)
        {
            this.main = Program.Start(new NameValueCollection
            {
                { "ServerIP", "127.0.0.1" }, { "ServerPort", this.server.Port.ToString() }, { "UserID", "1" }, { "UserName", "alice" },
                { "Password", "pw" }, { "Role", role }, { "RoomID", "1" }, { "RoomOwner", "alice" }, { "RoomType", "公开" }, { "RoomServiceStore", this.store },
            });
            this.main.Show();
            // Start returns only after the room list shows all four seeded members.
            ChatClientTests.WaitFor(() => ChatClientTests.Users(this.main).Count == 4);
        }

        /// <summary>
        /// Walks the tree depth first, yielding each child before its own descendants. The parent
        /// itself is never yielded.
        /// </summary>
        private static IEnumerable<T> All<T>(Control parent) where T : Control
        {
            foreach (Control child in parent.Controls)
            {
                if (child is T)
                {
                    yield return (T)child;
                }
                foreach (T inner in All<T>(child))
                {
                    yield return inner;
                }
            }
        }

        private ChatListBox UserList
        {
            get { return (ChatListBox)this.main.Controls.OfType<User_List>().Single().Controls[0]; }
        }

        private static void Raise(Control control, string method, EventArgs args)
        {
            // The method is looked up as a non-public instance method, so protected handlers such
            // as OnMouseDown are found and run as they would for real input.
            control.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(control, new object[] { args });
        }

        /// <summary>
        /// Clicks the user's row in the room list.
        /// </summary>
        private void Select(string name)
        {
            ChatListItem.ChatListSubItemCollection users = ChatClientTests.Users(this.main);
            // Single throws if the name is missing or appears twice.
            int row = Enumerable.Range(0, users.Count).Single(i => users[i].DisplayName == name);
            // The test assumes a 24-pixel offset and rows 50 pixels high, and clicks 20 pixels
            // into the row at x 60. For example, row 2 gives y = 24 + 100 + 20 = 144.
            MouseEventArgs click = new MouseEventArgs(MouseButtons.Left, 1, 60, 24 + row * 50 + 20, 0);
            // Mouse-down is raised before the click, so the row is selected by the time click
            // handlers run.
            Raise(this.UserList, "OnMouseDown", click);
            Raise(this.UserList, "OnMouseClick", click);
        }

        private void ClickMenu(string text)
        {
            this.UserList.ContextMenuStrip.Items.Cast<ToolStripItem>().Single(item => item.Text == text).PerformClick();
        }

        private CMain OpenChatWith(string name)
        {
            this.Select(name);
            this.ClickMenu("传送消息");
            // Opening the chat must have produced exactly one CMain for that user name.
            return Application.OpenForms.OfType<CMain>().Single(chat => chat.USERNAME == name);
        }

        private Information BobReceives(int informationType)
        {
            Information info;
            do
            {
                // Each wait lasts up to 5000 ms. Messages of other types are dropped for good, so
                // a later call cannot see them.
                Assert.True(this.bobReceived.TryTake(out info, 5000));
            }
            while (info.InformationType != informationType);
            return info;
        }

        private static RichTextBox Input(CMain chat)
        {
            // The third child of the chat's single TextChatControl is taken as the input box. Its
            // first child is read elsewhere as the conversation display.
            return (RichTextBox)All<TextChatControl>(chat).Single().Controls[2];
        }

        private static void ClickTool(CMain chat, string text)
        {
            // Searches the items of every tool strip in the window and requires exactly one item
            // with the text.
            All<ToolStrip>(chat).SelectMany(strip => strip.Items.Cast<ToolStripItem>()).Single(item => item.Text == text).PerformClick();
        }

        private static AgileRichTextBox History(CMain chat)
        {
            // The AgileRichTextBox that is not directly inside the TextChatControl is the history
            // view opened by the 记录 tool.
            return All<AgileRichTextBox>(chat).Single(box => !(box.Parent is TextChatControl));
        }

        private static TextChatContract Contract(Information info)
        {
            return (TextChatContract)SerializeHelper.DeserializeBytes(info.Content, 0, info.Content.Length);
        }

        [Fact]
        public void StartWithNoServerOnThePortTellsWhyAndEnds()
        {
            System.Net.Sockets.TcpListener probe = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
            probe.Start();
            string port = ((System.Net.IPEndPoint)probe.LocalEndpoint).Port.ToString();
            probe.Stop();
            // Binding a listener to port 0 lets the system pick a free port, and stopping it
            // leaves nothing listening there. Program.Start is expected to return null and show a
            // box starting with 登录失败：.
            Assert.Null(Program.Start(new NameValueCollection { { "ServerIP", "127.0.0.1" }, { "ServerPort", port }, { "UserName", "alice" }, { "Role", "1" }, { "RoomServiceStore", this.store } }));
            Assert.Contains(this.messageBoxes, text => text != null && text.StartsWith("登录失败："));
        }

        [Fact]
        public void ChatBothWaysIsShownAndKeptInHistory()
        {
            this.Start("2");
            // A message from carol is placed in alice's database first, so the history check can
            // show that only the conversation with bob is listed.
            new USqlist.SQLiteDBHelper(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "SelSay_alice.db"))
                .ExecuteNonQuery("insert into _LiaoT(_Endpoint,_sUsErId,_Message,_IsRich,_sTime) values(@from,'alice',@text,'false','now')",
                    new[] { new System.Data.SQLite.SQLiteParameter("@from", "carol"), new System.Data.SQLite.SQLiteParameter("@text", "from carol") });
            CMain chat = this.OpenChatWith("bob");
            Input(chat).Text = "hello bob [/3]";
            ((IButtonControl)chat.AcceptButton).PerformClick();
            // Information type 0 carries the serialized text contract. The face code is sent
            // exactly as typed, and the contract is expected to be marked as holding a foreign
            // object.
            TextChatContract sent = Contract(this.BobReceives(0));
            Assert.Equal("hello bob [/3]", sent.Text);
            Assert.True(sent.ContainsForeignObject);

            this.bob.CustomizeOutter.SendBlob("alice", 0, SerializeHelper.SerializeObject(new TextChatContract("hi alice")), 1024);
            // The TextChatControl's first child shows the conversation, so bob's reply must appear
            // there.
            RichTextBox shown = (RichTextBox)All<TextChatControl>(chat).Single().Controls[0];
            ChatClientTests.WaitFor(() => shown.Text.Contains("hi alice"));

            ClickTool(chat, "记录");
            string history = History(chat).Text;
            // Both texts must be present, and the sent one must come before the reply. If the
            // reply is missing, the upper bound becomes -2; if the sent text is missing, its index
            // is -1. For example, an index of 10 with the reply at 40 lies within [0, 39].
            Assert.InRange(history.IndexOf("hello bob [/3]"), 0, history.IndexOf("hi alice") - 1);
            Assert.DoesNotContain("carol", history);
        }

        [Fact]
        public void NudgeShakesThePeersWindow()
        {
            this.Start("2");
            CMain chat = this.OpenChatWith("bob");
            int moves = 0;
            chat.LocationChanged += (sender, e) => moves++;
            // bob sends a one-byte message of type 100. Eight or more location changes count as a
            // shake, after which the window must still be visible.
            this.bob.CustomizeOutter.Send("alice", 100, new byte[1]);
            ChatClientTests.WaitFor(() => moves >= 8);
            Assert.True(chat.Visible);

            ClickTool(chat, "抖动");
            // The nudge tool must in turn send bob a type 100 message.
            this.BobReceives(100);
        }

        [Fact]
        public void SendModeIsStoredAndAppliedWhenAChatOpens()
        {
            this.Start("2");
            CMain chat = this.OpenChatWith("bob");
            // The send-mode menu hangs off the only SkinButton that has a context menu. Choosing
            // Ctrl+Enter clears AcceptButton, so a plain Enter no longer sends.
            All<SkinButton>(chat).Single(button => button.ContextMenuStrip != null).ContextMenuStrip.Items.Cast<ToolStripItem>().Single(item => item.Text == "按Ctrl+Enter键发送消息").PerformClick();
            Assert.Null(chat.AcceptButton);

            chat.Dispose();
            this.main.Close();
            // Waits until the server sees alice offline, so the second start logs on from scratch.
            ChatClientTests.WaitFor(() => !this.server.Engine.UserManager.IsUserOnLine("alice"));
            this.Start("2");
            // After the restart, IFENTER is false and no AcceptButton is set, which shows the
            // chosen mode was read back. The database is deleted only when the test starts.
            Assert.False(SelfTol.Tools.IFENTER);
            chat = this.OpenChatWith("bob");
            Assert.Null(chat.AcceptButton);
            Input(chat).Text = "by ctrl enter";
            // A plain Enter must leave the text in the box unsent. The Ctrl+Enter that follows
            // must deliver it to bob.
            Raise(Input(chat), "OnKeyDown", new KeyEventArgs(Keys.Enter));
            Assert.Equal("by ctrl enter", Input(chat).Text);
            Raise(Input(chat), "OnKeyDown", new KeyEventArgs(Keys.Enter | Keys.Control));
            Assert.Equal("by ctrl enter", Contract(this.BobReceives(0)).Text);
        }

        [Fact]
        public void FacePickerPutsTheClickedFaceIntoTheMessage()
        {
            this.Start("2");
            CMain chat = this.OpenChatWith("bob");
            ClickTool(chat, "表情");
            EmotionForm picker = Application.OpenForms.OfType<EmotionForm>().Single();
            Assert.True(picker.Visible);
            FaceEmotionBoard board = (FaceEmotionBoard)picker.Controls[0];
            // With the board's defaults (15 per line, 24-pixel images, 4-pixel span, 28-pixel
            // step), x = 121 lies in column 4 and y = 233 lies in row 8. That gives 0-based index
            // 8 × 15 + 4 = 124, for which the input is expected to read [/125].
            Raise(board, "OnMouseClick", new MouseEventArgs(MouseButtons.Left, 1, 4 + 4 * 28 + 5, 4 + 8 * 28 + 5, 0));
            Assert.Equal("[/125]", Input(chat).Text);
            Assert.False(picker.Visible);
        }

        [Fact]
        public void AdminMenuGrantsRevokesAndKicksThroughTheRoomService()
        {
            this.Start("2");
            this.Select("carol");
            this.ClickMenu("设为管理员");
            // Granting admin must tell bob the name as a type 101 message in UTF-8, and the room
            // service queried directly must now list carol.
            Assert.Equal("carol", Encoding.UTF8.GetString(this.BobReceives(101).Content));
            Assert.Contains("carol", Costom.StaticTool.UserSerLis.ReadRoomAdmin("alice").Cast<string>());

            this.Select("carol");
            this.ClickMenu("撤销管理员");
            Assert.Equal("carol", Encoding.UTF8.GetString(this.BobReceives(102).Content));
            Assert.DoesNotContain("carol", Costom.StaticTool.UserSerLis.ReadRoomAdmin("alice").Cast<string>());

            bool kicked = false;
            // bob's BeingKickedOut event shows the kick went through the server. He must also be
            // gone from the room's ReadLogin records.
            this.bob.BeingKickedOut += () => kicked = true;
            this.Select("bob");
            this.ClickMenu("踢出房间");
            ChatClientTests.WaitFor(() => kicked);
            // The name is matched with its bars so that a longer name containing bob does not
            // match.
            Assert.DoesNotContain(Costom.StaticTool.UserSerLis.ReadLogin("1", "").Cast<string>(), record => record.Contains("|bob|"));
            // Keeps captured strings longer than two characters, without repeats, and expects
            // exactly these three notices in this order.
            Assert.Equal(new[] { "已分配权限", "已撤销权限", "此用户被踢出房间,暂不能发送信息" }, this.messageBoxes.Where(text => text != null && text.Length > 2).Distinct());

            this.messageBoxCloser.Interval = 4000;
            using (TransportConnection carol = this.server.Logon("carol"))
            {
                // carol, logged on separately, kicks alice out, and alice's main form is expected
                // to end up disposed.
                carol.BasicOutter.KickOut("alice");
                ChatClientTests.WaitFor(() => this.main.IsDisposed);
            }
            Assert.Contains("您已被踢出房间", this.messageBoxes);
        }

        [Fact]
        public void AdminMenuFollowsSelectionAndOwnAdminRight()
        {
            this.Start("2");
            ToolStripItemCollection menu = this.UserList.ContextMenuStrip.Items;
            Func<string, bool> shown = text => menu.Cast<ToolStripItem>().Single(item => item.Text == text).Available;
            // The kick item may not be available at first, so the test waits for it before
            // checking the per-row items.
            ChatClientTests.WaitFor(() => shown("踢出房间"));
            this.Select("bob");
            // bob is a seeded admin of room 1, so only revoking is offered for him. dave is not an
            // admin, so only granting is offered.
            Assert.False(shown("设为管理员"));
            Assert.True(shown("撤销管理员"));
            this.Select("dave");
            Assert.True(shown("设为管理员"));
            Assert.False(shown("撤销管理员"));

            // Calls OnDeleteAdminUser with alice's own name, as if her admin right were revoked.
            // The kick item must then be hidden.
            this.main.Controls.OfType<User_List>().Single().OnDeleteAdminUser(new System.Collections.ArrayList { "alice" });
            Assert.False(shown("踢出房间"));
        }

        [Fact]
        public void OnlineMarksFollowLogonAndLogoff()
        {
            this.Start("2");
            // Looks carol up by name in the freshly read list on every poll.
            Func<string> status = () => Enumerable.Range(0, ChatClientTests.Users(this.main).Count).Select(i => ChatClientTests.Users(this.main)[i]).Single(user => user.DisplayName == "carol").Status.ToString();
            Assert.Equal("OffLine", status());
            TransportConnection carolClient = this.server.Logon("carol");
            ChatClientTests.WaitFor(() => status() == "OnLine");
            carolClient.Dispose();
            ChatClientTests.WaitFor(() => status() == "OffLine");
        }

        [Fact]
        public void AnnouncementIsPostedOrRefusedWhenOnlySpaces()
        {
            this.Start("2");
            All<Button>(this.main).Single(button => button.Text == "发布公告").PerformClick();
            GongGao dialog = Application.OpenForms.OfType<GongGao>().Single();
            All<SkinTextBox>(dialog).Single().SkinTxt.Text = "   ";
            All<SkinButton>(dialog).Single().PerformClick();
            // A text of spaces only must be refused with a notice, and the dialog must stay open.
            Assert.Contains("公告不能全是空格!", this.messageBoxes);
            Assert.False(dialog.IsDisposed);

            All<SkinTextBox>(dialog).Single().SkinTxt.Text = "今晚八点开会";
            All<SkinButton>(dialog).Single().PerformClick();
            // Real text must appear in the main form's announcement box and close the dialog.
            Assert.Equal("今晚八点开会", this.main.skinTextBox1.SkinTxt.Text);
            Assert.True(dialog.IsDisposed);
        }

        [Fact]
        public void HeadImagesFallBackToDefaultsWhenTheWebHostIsUnreachable()
        {
            this.Start("1");
            CMain chat = this.OpenChatWith("bob");
            // Waits for any picture box in the chat whose ImageLocation ends in _default.jpg. A
            // null location is read as an empty string.
            ChatClientTests.WaitFor(() => All<PictureBox>(chat).Any(box => (box.ImageLocation ?? "").EndsWith("_default.jpg")));
        }
    }
}
