/*
 * Room window that owns the logged-on connection. Engine events arrive on other threads and are
 * moved to the UI thread with BeginInvoke. A 3-second UI timer compares the server's online users
 * with the last snapshot to update the list. Chat windows are kept per user name and reopened
 * after closing. Closing the form disposes the connection.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using CCWin;
using CCWin.SkinControl;
using ESFramework.Passive;
using ESPlus.Application;
using SelfTol;
using USqlist;

namespace SelSayChat
{
    /// <summary>
    /// 房间主窗口：上为房间公告，下为房间的用户列表（在线的标为在线）；为每个聊天对象开一个CMain，
    /// 收到的信息交给对应的CMain（类型0为聊天消息，100为抖动），管理员的变动通知其他用户.
    /// </summary>
    public class QCMain : CCSkinMain
    {
        /// <summary>
        /// 自定义信息的类型.
        /// </summary>
        private const int TextChatType = 0;
        private const int NudgeType = 100;
        /// <summary>
        /// Types 101 and 102 carry a user name as UTF-8 bytes; TellOthers sends them and
        /// OnInformation reads them.
        /// </summary>
        private const int AdminAddedType = 101;
        private const int AdminRemovedType = 102;

        private readonly TransportConnection engine;
        private readonly SQLiteDBHelper sqliteHelper;
        private readonly string roomID;
        private readonly Dictionary<string, CMain> chats = new Dictionary<string, CMain>();
        private readonly Timer onlineTimer = new Timer { Interval = 3000 };
        /// <summary>
        /// The last list from GetAllOnlineUsers; RefreshOnline compares against it, and TellOthers
        /// sends to it.
        /// </summary>
        private List<string> online = new List<string>();

        public SkinTextBox skinTextBox1;
        private readonly User_List userList = new User_List();

        public QCMain(TransportConnection engine, SQLiteDBHelper sqliteHelper, string roomID, string roomOwnerName, string roomType)
        {
            this.engine = engine;
            this.sqliteHelper = sqliteHelper;
            this.roomID = roomID;
            this.Text = Tools.USER_NAME;
            this.ClientSize = new Size(260, 640);

            this.skinTextBox1 = new SkinTextBox { Dock = DockStyle.Top, Height = 90 };
            this.skinTextBox1.SkinTxt.Multiline = true;
            this.skinTextBox1.SkinTxt.ReadOnly = true;
            this.skinTextBox1.SkinTxt.Dock = DockStyle.Fill;
            Button announceButton = new Button { Text = "发布公告", Dock = DockStyle.Top };
            announceButton.Click += (sender, e) => new GongGao { Qcmain = this }.Show();
            // The Fill list is added first, so it is laid out last under the two top-docked
            // controls; skinTextBox1, added last, sits at the very top.
            this.userList.Dock = DockStyle.Fill;
            this.Controls.Add(this.userList);
            this.Controls.Add(announceButton);
            this.Controls.Add(this.skinTextBox1);

            this.userList.OnButtonClick += this.UserList_OnButtonClick;
            // Engine events come from other threads, so each one is queued to the UI thread with
            // BeginInvoke.
            this.engine.InformationReceived += info => this.BeginInvoke(new Action<Information>(this.OnInformation), info);
            this.engine.BeingKickedOut += () => this.BeginInvoke(new Action<string>(this.Quit), "您已被踢出房间");
            this.engine.BeingPushedOut += () => this.BeginInvoke(new Action<string>(this.Quit), "您的帐号已在别处登录");
            this.onlineTimer.Tick += (sender, e) => this.RefreshOnline();

            // The first snapshot marks users online before the timer starts; the timer then ticks
            // on the UI thread every 3000 ms.
            this.online = this.engine.BasicOutter.GetAllOnlineUsers();
            this.userList.Friends = this.online;
            this.userList.OnLineUser(roomID, roomOwnerName, roomType);
            this.onlineTimer.Start();
        }

        /// <summary>
        /// 按服务器上的在线用户更新列表中的在线标记.
        /// </summary>
        private void RefreshOnline()
        {
            List<string> now = this.engine.BasicOutter.GetAllOnlineUsers();
            // Example: snapshot [a, b] and now [b, c] mark a offline and b, c online, and [b, c]
            // becomes the snapshot.
            this.userList.OfflineUser(this.online.Except(now).ToList());
            this.userList.OnLineUser(now);
            this.online = now;
        }

        /// <summary>
        /// 与该用户的聊天窗口，没有或已关闭时新开.
        /// </summary>
        private CMain GetChat(string userName, string userID)
        {
            CMain chat;
            if (!this.chats.TryGetValue(userName, out chat) || chat.IsDisposed)
            {
                // When no ID is given, as for incoming information, the ID is looked up in the
                // room's login records.
                chat = new CMain(this.engine.CustomizeOutter, this.sqliteHelper) { USERID = userID ?? this.FindUserID(userName), USERNAME = userName };
                chat.WindowTitle(userName);
                this.chats[userName] = chat;
            }
            chat.IFCLOSE = false;
            chat.Show();
            return chat;
        }

        private string FindUserID(string userName)
        {
            foreach (string record in Costom.StaticTool.UserSerLis.ReadLogin(this.roomID, ""))
            {
                string[] parts = record.Split('|');
                // Records are '|'-separated with exactly six fields, ID first and name second.
                // "42|alice|a|b|c|d" gives "42" for alice; no match gives an empty string.
                if (parts.Length == 6 && parts[1] == userName)
                {
                    return parts[0];
                }
            }
            return "";
        }

        private void OnInformation(Information info)
        {
            // Runs on the UI thread; information types other than these four are ignored.
            switch (info.InformationType)
            {
                case TextChatType:
                    // FromUserID serves as the window's user-name key and as the name FindUserID
                    // looks up; Program.Start logs on with the user name.
                    this.GetChat(info.FromUserID, null).ShowOtherTextChat(info.FromUserID, info.Content);
                    break;
                case NudgeType:
                    this.GetChat(info.FromUserID, null).ZhenDong();
                    break;
                case AdminAddedType:
                    this.userList.OnAdminUser(new ArrayList { Encoding.UTF8.GetString(info.Content) });
                    break;
                case AdminRemovedType:
                    this.userList.OnDeleteAdminUser(new ArrayList { Encoding.UTF8.GetString(info.Content) });
                    break;
            }
        }

        private void UserList_OnButtonClick(object sender, Tool.Event.MyControlEventArgs args)
        {
            // Result strings from User_List: "exitRoomUser" opens a chat, "touserid" kicks the
            // named user, and the admin results only notify other users. The local list is not
            // changed here.
            switch (args.Result)
            {
                case "exitRoomUser":
                    this.GetChat(args.USER_NAME, args.USER_ID);
                    break;
                case "touserid":
                    this.engine.BasicOutter.KickOut(args.USER_NAME);
                    break;
                case "adminUser":
                    this.TellOthers(AdminAddedType, args.USER_NAME);
                    break;
                case "deleteAdmin":
                    this.TellOthers(AdminRemovedType, args.USER_NAME);
                    break;
            }
        }

        private void TellOthers(int informationType, string userName)
        {
            // Sends one message per user in the last online snapshot, skipping this user; users
            // who came online since the last tick are not included.
            foreach (string user in this.online.Where(user => user != Tools.USER_NAME))
            {
                this.engine.CustomizeOutter.Send(user, informationType, Encoding.UTF8.GetBytes(userName));
            }
        }

        /// <summary>
        /// 被踢出或被挤掉：引擎已关闭，停止刷新在线用户，提示后关闭窗口.
        /// </summary>
        private void Quit(string reason)
        {
            this.onlineTimer.Stop();
            MessageBox.Show(reason);
            this.Close();
        }

        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            this.onlineTimer.Stop();
            this.engine.Dispose();
            base.OnFormClosed(e);
        }
    }
}
