/*
 * Runs one chat window with a single remote user, who is identified by USERID for form lookup and
 * pictures and by USERNAME for sending and history. An outgoing message comes from textChatControl
 * as a TextChatContract; it is serialized, logged to the local SQLite _LiaoT table and sent
 * asynchronously through pluginhost. Incoming bytes go through ShowOtherTextChat, which
 * deserializes them, logs them with sender and receiver swapped, and hands the contract back to
 * textChatControl. The history pane reads both directions back from _LiaoT. Loading starts a
 * background thread that fetches pictures and applies its UI changes through Invoke, and a close
 * while IFCLOSE is false only hides the form.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

using ESBasic;
using ESBasic.ObjectManagement.Forms;
using ESBasic.Widget;

using ESFramework.Demos.Client;
using ESFramework.Demos.Core;
using ESFramework;
using ESBasic.Helpers;
using System.Runtime.InteropServices;
using USqlist;
using System.Threading;
using SelfTol;
using _Image;
using System.Drawing.Drawing2D;
using System.Data.SQLite;
using System.Media;
using System.Net;
using ESPlus.Application.CustomizeInfo.Passive;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization.Formatters.Binary;
using Costom;
namespace SelSayChat
{
    public class CMain : CCWin.CCSkinMain, IManagedForm<string>
    {
        /// <summary>
        /// Parameterless delegate used with Invoke to run work on the UI thread from background or
        /// network threads.
        /// </summary>
        private delegate void UiCallback();
       
        /// <summary>
        /// Win32 values for a system move; SC_MOVE (0xF010) plus HTCAPTION (0x0002) gives the
        /// 0xF012 passed by the drag handlers.
        /// </summary>
        public const int WM_SYSCOMMAND = 0x0112;
        public const int SC_MOVE = 0xF010;
        public const int HTCAPTION = 0x0002;
        [DllImport("user32.dll")]
        public static extern bool FlashWindow(IntPtr hWnd, bool bInvert);
        [DllImport("user32.dll")]
        public static extern bool ReleaseCapture();
        [DllImport("user32.dll")]
        public static extern bool SendMessage(IntPtr hwnd, int wMsg, int wParam, int lParam);

        private IContainer components;
        private CCWin.SkinControl.SkinPanel bottomPanel;
        private CCWin.SkinControl.SkinButton sendButton;
        private CCWin.SkinControl.SkinButton closeButton;
        private CCWin.SkinControl.SkinLabel titleLabel;
        private CCWin.SkinControl.SkinButton sendMenuButton;
        private CCWin.SkinControl.SkinPanel topPanel;
        private CCWin.SkinControl.SkinPanel headPanel;
        private FontDialog fontDialog;
        private CCWin.SkinControl.SkinContextMenuStrip sendMenu;
        private ToolStripMenuItem enterSendItem;
        private ToolStripSeparator menuSeparator;
        private ToolStripMenuItem ctrlEnterSendItem;
        private TextChatControl textChatControl;
        private PictureBox pictureBox2;
        private PictureBox pictureBox1;
        private Panel panel1;
        private Panel panel4;
        private Panel panel2;
        private AgileRichTextBox showtext;
        private Panel panel3;
        private PictureBox closeHistoryPictureBox;

        /// <summary>
        /// Keys this form through FormID and selects the remote pictures in LoadHeadImages.
        /// </summary>
        public string USERID ;//对方的ID
        /// <summary>
        /// Destination for every send and the value matched against _Endpoint and _sUsErId in the
        /// history table.
        /// </summary>
        public string USERNAME;//对方的账户名
        /// <summary>
        /// While false, a close request only hides the form and sets this flag, so the next close
        /// really closes it.
        /// </summary>
        public bool IFCLOSE;
        /// <summary>
        /// Set to true when the form loads.
        /// </summary>
        public bool _IFCLOSE;
        public ArrayList _AL;

        /// <summary>
        /// Shared connection used for history reads and writes and for saving the Enter-to-send
        /// preference.
        /// </summary>
        private SQLiteDBHelper sqliteHelper; //数据库连接
        private sayimage sayImage;
        private ICustomizeOutter pluginhost;


        /// <summary>
        /// 与一个用户的聊天窗口：消息经pluginhost发送，聊天记录存于sqliteHelper；Tools.IFENTER决定按Enter是否发送.
        /// </summary>
        public CMain(ICustomizeOutter pluginhost, SQLiteDBHelper sqliteHelper)
        {
            // Controls must exist before the handlers and AcceptButton below are wired to them.
            this.InitializeComponent();
            this.pluginhost = pluginhost;
            this.sqliteHelper = sqliteHelper;
            this.sayImage = new sayimage();
            // Toolbar buttons from the chat control (shake, history) are routed to
            // ChatTool_ButtonClick by their Result text.
            this.textChatControl.ButtonClick += this.ChatTool_ButtonClick;
            this.textChatControl.SendButton = this.sendButton;
            // Overrides the designer's AcceptButton, so Enter triggers sendButton only when the
            // saved preference Tools.IFENTER is true.
            this.AcceptButton = Tools.IFENTER ? this.sendButton : null;
        }

#region 委托
        public delegate void MyControlEventHandler(object sender, Tool.Event.MyControlEventArgs args);
        public event MyControlEventHandler OnButtonClick;
#endregion

        //窗体的标题
        public void WindowTitle(string str)
        {
            // Passes the local User_ID, the title and an empty string to the chat control, then
            // shows the title; any failure is swallowed and leaves the label unchanged.
            try
            {
                this.textChatControl.Initialize(SelfTol.Tools.User_ID, str, "");
                this.titleLabel.Text = str;
            }
            catch
            { }
        } 

        /// <summary>
        /// Dispatches on the button's Result string; any other value does nothing.
        /// </summary>
        private void ChatTool_ButtonClick(object sender, Tool.Event.MyControlEventArgs args)
        {
            try
            {
                if (args.Result.Equals("抖动"))
                {
                    // A one-byte payload with message type 100 tells the peer to shake, then the
                    // local window shakes as well.
                    byte[] ss = new byte[1];
                    pluginhost.Send(USERNAME, 100, ss);
                    Nudge();
                }
                if (args.Result.Equals("记录"))
                {
                    // Toggles the history pane: panel4 replaces the picture panel and both the
                    // right column and the form grow by 200 pixels, e.g. panel1 150 → 350; hiding
                    // subtracts the same 200 and clears the text.
                    if (!panel4.Visible)
                    {
                        panel2.Visible = false;
                        panel4.Visible = true;
                        panel1.Width = panel2.Width + 200;
                        this.Width = this.Width + 200;
                        FindliaotNOtSqlNEw();//查询聊天记录
                    }
                    else
                    {
                        panel2.Visible = true;
                        panel4.Visible = false;
                        panel1.Width = panel1.Width - 200;
                        this.Width = this.Width - 200;
                        this.showtext.Clear();
                    }
                }
            }
            catch
            { }

        }
       //查询聊天记录
        private void FindliaotNOtSqlNEw()
        {
            // Fills showtext with every row exchanged between the local USER_NAME and USERNAME, in
            // either direction, in insertion order by _Id.
            try
            {
                string sendsql = "";

                 sendsql =
                    "select * from _LiaoT where (_Endpoint=@LocalId and _sUsErId=@UsErId) or (_Endpoint=@UsErId and _sUsErId=@LocalId) order by _Id asc";
                SQLiteParameter[] parameters = new SQLiteParameter[]
                {
                    new SQLiteParameter("@LocalId", SelfTol.Tools.USER_NAME),
                    new SQLiteParameter("@UsErId", USERNAME)
                };
     
                // Columns are read by ordinal position, so a change to the _LiaoT column order
                // shifts what each index shows.
                SQLiteDataReader reader = sqliteHelper.ExecuteReader(sendsql, parameters);
                while (reader.Read())
                {
                    try
                    {
                        // Header line in dark green, built from columns 1 and 7 of the row.
                        showtext.AppendRichText(string.Format("\r\n{0} {1}",
                                       reader.GetValue(1).ToString(), reader.GetValue(7).ToString()), null, null, Color.DarkGreen);
                        // Stored messages have CRLF replaced by the "dddddddd" marker; this
                        // restores the line breaks.
                        string formatText = reader.GetValue(3).ToString().Replace("dddddddd", "\r\n");

                        string isRich = reader.GetValue(5).ToString();
                        // The _IsRich column holds the lowercase "true"/"false" written by the
                        // send and receive paths; rich rows are RTF and must go through AppendRtf.
                        if (isRich.ToLower().Equals("true"))
                        {
                            showtext.AppendRtf(formatText);
                        }
                        else
                        {
                            // A failing row is skipped by the inner catch, and the remaining rows
                            // are still shown.
                            showtext.AppendRichText(formatText, null, null, Color.Black);
                        }
                        showtext.AppendText("\r\n");
                        showtext.ScrollToCaret();
                    }
                    catch
                    { }
                }
                // The reader is closed only after the loop finishes; an exception raised before
                // this point skips the close.
                reader.Close();
                reader.Dispose();

            }
            catch
            { }
        }

        /// <summary>
        /// /对话窗口关闭的事件
        /// </summary>
        private void CMain_FormClosing(object sender, FormClosingEventArgs e)
        {
            try
            {
                // The first close is turned into a hide, so the form instance and its chat state
                // survive until a later close while IFCLOSE is true.
                if (!IFCLOSE)
                {
                    IFCLOSE = true;
                    e.Cancel = true;
                    this.Hide();
                }
            }
            catch
            { }
        }
       //移动窗口整个面板都可以移动
        private void topPanel_MouseDown(object sender, MouseEventArgs e)
        {
            try
            {
                // Releasing the mouse capture and sending the 0xF012 system command lets Windows
                // drag the whole form from this panel.
                ReleaseCapture();
                SendMessage(this.Handle, WM_SYSCOMMAND, 0xF012, 0);
            }
            catch
            { }
        }

        private void CMain_Load(object sender, EventArgs e)
        {
            try
            {
                // Picture loading runs on a separate thread so network and file access do not
                // block the form from appearing.
                _IFCLOSE = true;
                Thread th = new Thread(new ThreadStart(LoadHeadImages));
                th.Start();
            }
            catch
            { }
        }

        //振动的代理函数
        public void _ZhenDong()
        {
            // Restores a minimized window and toggles TopMost around the shake so the window comes
            // to the front without staying on top.
            try
            {
                 if (this.WindowState == FormWindowState.Minimized)
                    {
                        this.WindowState = FormWindowState.Normal;
                    }
                    this.TopMost = true;
                    this.Focus();
                    Nudge();
                    this.TopMost = false;
            }
            catch
            { }
        }

        /// <summary>
        /// Entry point for non-UI threads: marshals _ZhenDong onto the UI thread and swallows
        /// failures such as a form without a handle.
        /// </summary>
        public void ZhenDong()
        {
            try
            {
                this.Invoke(new UiCallback(_ZhenDong));
            }
            catch
            { }
        }

        /// <summary>
        /// 图片按比例缩放
        /// </summary>
        /// <param name="image">原图片</param>
        /// <param name="width">缩放图片的宽度</param>
        /// <param name="height">缩放图片的高度</param>
        /// <returns>缩放后的图片</returns>
        public Image GetThumbnail(Image image, int width, int height)
        {
            // Draws the whole source into the full width×height rectangle, so the aspect ratio
            // follows the requested size; e.g. a 300×300 source becomes 150×205, stretched
            // vertically. The caller owns the returned bitmap, and the source is not disposed
            // here.
            Bitmap bmp = new Bitmap(width, height);
            Graphics gr = Graphics.FromImage(bmp);
            gr.SmoothingMode = SmoothingMode.HighQuality;// 指定高质量的呈现模
            gr.CompositingQuality = System.Drawing.Drawing2D.CompositingQuality.HighQuality;
            gr.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
            Rectangle destRect = new Rectangle(0, 0, width, height);
            gr.DrawImage(image, destRect, 0, 0, image.Width, image.Height, GraphicsUnit.Pixel);
            gr.Dispose();
            return bmp;
        }
        //加载头像
        private void LoadHeadImages()
        {
            try
            {
                // Local picture path: startupPath\headimg\{Role}_{User_ID}.jpg.
                string path = Application.StartupPath + @"\headimg\" + Tools.Role + "_" + Tools.User_ID + ".jpg";

                // Only roles 1 and 2 load pictures; any other role leaves the designer defaults.
                switch (SelfTol.Tools.Role)
                {
                    case 1:
                        {
                             // Role 1 shows the local file by location, so a missing file falls
                             // back to the picture box's error image instead of throwing.
                             this.Invoke(new UiCallback(() => this.pictureBox1.ImageLocation = path));

                             // The first entry of the returned list is a server-relative path; an
                             // empty string, an empty list or any download error selects the local
                             // default picture.
                             ArrayList arr = Costom.StaticTool.UserSerLis.FXSImg(USERID);
                             try
                             {
                                 if (arr[0].ToString() != "")
                                 {
                                     // Strips the "headimg/" folder prefix and appends the rest to
                                     // the remote upload base address.
                                     string imgpath = arr[0].ToString().Replace("headimg/", "");
                                     imgpath = "http://www.chat-host.example/api.php/Public/upload" + imgpath;
                                     WebRequest imgrequest = WebRequest.Create(imgpath);
                                     WebResponse imgResponse = imgrequest.GetResponse();
                                     Stream imgStream = imgResponse.GetResponseStream();
                                     Image image = Image.FromStream(imgStream);
                                     // Scaled to 150×205, the size of pictureBox2, before being
                                     // handed to the UI thread.
                                     Image thumbnail = this.GetThumbnail(image, 150, 205);
                                     imgResponse.Close();
                                     this.Invoke(new UiCallback(delegate
                                     {
                                         this.pictureBox2.Image = thumbnail;
                                         this.headPanel.BackgroundImage = this.pictureBox2.Image;
                                     }));
                                 }
                                 else
                                 {
                                     this.Invoke(new UiCallback(delegate
                                     {
                                         this.pictureBox2.ImageLocation = Application.StartupPath + @"\头像\_default.jpg";
                                         this.headPanel.BackgroundImage = this.pictureBox2.Image;
                                     }));
                                 }
                             }
                             catch
                             {
                                 this.Invoke(new UiCallback(delegate
                                 {
                                     this.pictureBox2.ImageLocation = Application.StartupPath + @"\头像\_default.jpg";
                                     this.headPanel.BackgroundImage = this.pictureBox2.Image;
                                 }));
                             }
                             // Clearing the list does not affect the thumbnail that has already
                             // been assigned.
                             arr.Clear();

                           
                            break;
                        }
                    case 2:
                        {
                            //头像
                            System.Drawing.Image serImage = System.Drawing.Image.FromFile(path);
                            // Role 2 decodes the local file directly, so if it is missing the
                            // outer catch ends the method and the second picture is never
                            // requested.
                            Image head = this.GetThumbnail(serImage, 150, 205);
                            // The source image is released once the thumbnail has been drawn,
                            // which frees the file handle that Image.FromFile keeps.
                            serImage.Dispose();
                            this.Invoke(new UiCallback(() => this.pictureBox1.Image = head));
                            //二维码
                            ArrayList arr = Costom.StaticTool.UserSerLis.UserImg(USERID);
                            try
                            {
                                if (arr[0].ToString() != "")
                                {
                                    // Same flow as role 1, but with the "xiaoerImg/" prefix and a
                                    // different default picture.
                                    string imgpath = arr[0].ToString().Replace("xiaoerImg/", "");
                                    imgpath = "http://www.chat-host.example/api.php/Public/upload/" + imgpath;
                                    WebRequest imgrequest = WebRequest.Create(imgpath);
                                    WebResponse imgResponse = imgrequest.GetResponse();
                                    Stream imgStream = imgResponse.GetResponseStream();
                                    Image image = Image.FromStream(imgStream);
                                    Image thumbnail = this.GetThumbnail(image, 150, 205);
                                    imgResponse.Close();
                                    this.Invoke(new UiCallback(delegate
                                    {
                                        this.pictureBox2.Image = thumbnail;
                                        this.headPanel.BackgroundImage = this.pictureBox2.Image;
                                    }));
                                }
                                else
                                {
                                    this.Invoke(new UiCallback(delegate
                                    {
                                        this.pictureBox2.ImageLocation = Application.StartupPath + @"\头像\默认海报.jpg";
                                        this.headPanel.BackgroundImage = this.pictureBox2.Image;
                                    }));
                                }
                            }
                            catch
                            {
                                this.Invoke(new UiCallback(delegate
                                {
                                    this.pictureBox2.ImageLocation = Application.StartupPath + @"\头像\默认海报.jpg";
                                    this.headPanel.BackgroundImage = this.pictureBox2.Image;
                                }));
                            }
                            arr.Clear();
                            break;
                        }


                }

            } 

            catch
            { }
        }
        //关闭chat 窗口
        private void closeButton_Click(object sender, EventArgs e)
        {
            // Goes through CMain_FormClosing, so this hides rather than closes while IFCLOSE is
            // false.
            this.Close();
        }

        /// 窗口的动画
        public  void Nudge()
        {
            try
            {
                // Plays the shake sound asynchronously while the loop below moves the form.
                SoundPlayer shake = new SoundPlayer(Properties.Resources.shake);
                if (this.WindowState == FormWindowState.Minimized)
                {
                    this.WindowState = FormWindowState.Normal;
                }
                // Four rounds of +2/+2 then −2/−2 pixel moves with 60 ms pauses block the calling
                // thread for 8 × 60 = 480 ms, after which the original position is restored.
                int offset = 0;
                Point oldpos = this.Location;
                Point newpos1 = new Point(oldpos.X + 2, oldpos.Y + 2);
                Point newpos2 = new Point(oldpos.X - 2, oldpos.Y - 2);
                shake.Play();
                while (offset < 4)
                {
                    this.Location = newpos1;
                    Thread.Sleep(60);
                    this.Location = newpos2;
                    Thread.Sleep(60);
                    offset++;
                }
                this.Location = oldpos;

            }
            catch
            { }
        }

        /// <summary>
        /// Makes Enter trigger sendButton and saves the choice as _IfEnter=1 in the _User row with
        /// _Id 1, which is where Tools.IFENTER is persisted.
        /// </summary>
        private void enterSendItem_Click(object sender, EventArgs e)
        {
            try
            {
                this.AcceptButton = this.sendButton;
                Tools.IFENTER = true;
                string updatesql = "update _User set _IfEnter=1  where _Id=1";
                sqliteHelper.ExecuteNonQuery(updatesql, null);
            }
            catch
            { }
        }

        private void ctrlEnterSendItem_Click(object sender, EventArgs e)
        {
            try
            {
                // Without an AcceptButton, Enter no longer sends; the preference is saved only
                // when a database helper exists.
                this.AcceptButton = null;
                Tools.IFENTER = false;
                if (sqliteHelper != null)
                {
                    string updatesql = "update _User set _IfEnter=0  where _Id=1";
                    sqliteHelper.ExecuteNonQuery(updatesql, null);
                }
            }
            catch
            { }
        }

        private void bottomPanel_MouseDown(object sender, MouseEventArgs e)
        {
            try
            {
                // Same system-move drag as the top panel, so the bottom strip can also move the
                // window.
                ReleaseCapture();
                SendMessage(this.Handle, WM_SYSCOMMAND, 0xF012, 0);
            }
            catch
            { }
        }

        /// <summary>
        /// 发送文本（文本核图片混合消息）
        /// </summary>
        private void sendButton_Click(object sender, EventArgs e)
        {
            // Collects the outgoing contract from the chat control; the log stores the RTF when
            // the contract contains foreign objects such as pictures, otherwise the plain text.
            try
            {
                //要发送给对方的对象
                TextChatContract contract = this.textChatControl.button_send_Click();
                //要序列化的对象
                byte[] serializedData = SerializeHelper.SerializeObject (contract);

                string message = "";
                if (contract.ContainsForeignObject)
                {
                    message = contract.Rtf;
                }
                else
                {
                    message = contract.Text;
                }


                // A serialized payload of one byte or less is neither logged nor sent.
                if (serializedData.Length > 1)
                {
                    #region 聊天记录保存
                    // The log row records the local USER_NAME as _Endpoint and USERNAME as
                    // _sUsErId; the receive path swaps them, so one two-way query finds both
                    // directions.
                    try
                    {   string messageOnly = Guid.NewGuid().ToString();
                        string insertSql =
                        "insert into _LiaoT" +
                        "(_MessageOnly,_Endpoint,_sTime,_Message,_IsRich,_sUsErId,_IfSee,_LocalId,_iTime,_iTiCk)" +
                        " values(@MessageOnly,@Endpoint,@sTime,@Message,@IsRich,@sUsErId,0,@LocalId,@iTime,@iTiCk)";
                        SQLiteParameter[] parameters = new SQLiteParameter[]
                        {
                            new SQLiteParameter("@MessageOnly", messageOnly),
                            new SQLiteParameter("@Endpoint", SelfTol.Tools.USER_NAME),
                            new SQLiteParameter("@sTime", DateTime.Now.ToString()),
                            new SQLiteParameter("@Message", message.Replace("\r\n", "dddddddd")),
                            new SQLiteParameter("@IsRich", contract.ContainsForeignObject.ToString().ToLower()),
                            new SQLiteParameter("@sUsErId", USERNAME),
                            new SQLiteParameter("@LocalId", SelfTol.Tools.User_ID),
                            new SQLiteParameter("@iTime", DateTime.Now.ToString()),
                            new SQLiteParameter("@iTiCk", DateTime.Now.Ticks.ToString())
                        };
                        // A failed insert is swallowed and the message is still sent.
                        sqliteHelper.ExecuteNonQuery(insertSql, parameters);
                        

                    }
                    catch
                    { }
                    #endregion
                    // BeginInvoke runs the send on a thread-pool thread so a large blob does not
                    // block the UI.
                    ESBasic.CbGeneric<byte[], string> sendBlob = new ESBasic.CbGeneric<byte[], string>(pluginhostSendBlob);
                    sendBlob.BeginInvoke(serializedData, USERNAME, null, null);
                }
            }
            catch (Exception)
            {
            }
        }

        private void pluginhostSendBlob(byte[] data, string remoteparty)
        {
            // Sends the serialized contract to USERNAME in 1024-sized pieces through pluginhost.
            pluginhost.SendBlob(USERNAME, 0, data, 1024);
        }

        private void pluginhostSendBlob(object o)
        {
            // An argument that is not a byte array arrives here as null.
            byte[] data = o as byte[];
            pluginhost.SendBlob(USERNAME, 0, data, 1024);
        }

        /// <summary>
        /// 显示收到对方的图片
        /// </summary>
        public void ShowOtherTextChat(string userID, byte[] broadcastContent)
        {
            try
            {
                // Called from outside the UI thread, so the flash is marshaled through Invoke; a
                // failure here does not stop the message from being shown.
                this.Invoke(new UiCallback(FlashIfInactive));
            }
            catch
            { }

            //显示收到的图片；不是聊天内容的数据被丢弃
            TextChatContract contract;
            try
            {
                // The custom binder is attached to the BinaryFormatter; any deserialization
                // failure returns silently, so nothing is logged or shown.
                contract = (TextChatContract)new BinaryFormatter { Binder = new TextChatContractBinder() }.Deserialize(new MemoryStream(broadcastContent));
            }
            catch (Exception)
            {
                return;
            }

            #region 聊天记录保存
            try
            {
                string message = "";
                if (contract.ContainsForeignObject)
                {
                    message = contract.Rtf;
                }
                else
                {
                    message = contract.Text;
                }
                string messageOnly = Guid.NewGuid().ToString();
                string insertSql =
                "insert into _LiaoT" +
                "(_MessageOnly,_Endpoint,_sTime,_Message,_IsRich,_sUsErId,_IfSee,_LocalId,_iTime,_iTiCk)" +
                " values(@MessageOnly,@Endpoint,@sTime,@Message,@IsRich,@sUsErId,0,@LocalId,@iTime,@iTiCk)";
                // Mirror of the send-side row: the remote USERNAME is the _Endpoint and the local
                // USER_NAME is _sUsErId.
                SQLiteParameter[] parameters = new SQLiteParameter[]
                {
                    new SQLiteParameter("@MessageOnly", messageOnly),
                    new SQLiteParameter("@Endpoint", USERNAME),
                    new SQLiteParameter("@sTime", DateTime.Now.ToString()),
                    new SQLiteParameter("@Message", message.Replace("\r\n", "dddddddd")),
                    new SQLiteParameter("@IsRich", contract.ContainsForeignObject.ToString().ToLower()),
                    new SQLiteParameter("@sUsErId", SelfTol.Tools.USER_NAME),
                    new SQLiteParameter("@LocalId", SelfTol.Tools.User_ID),
                    new SQLiteParameter("@iTime", DateTime.Now.ToString()),
                    new SQLiteParameter("@iTiCk", DateTime.Now.Ticks.ToString())
                };
                sqliteHelper.ExecuteNonQuery(insertSql, parameters);
            }
            catch
            { }
            #endregion
            // Display happens even if logging failed.
            this.textChatControl.ShowOtherTextChat(userID, contract);
        }


        /// <summary>
        ///闪动窗体
        /// </summary>
        private void FlashIfInactive()
        {
            try
            {
                // Flashes the taskbar button only when the user is not already looking at this
                // window.
                if (this.WindowState == FormWindowState.Minimized || !this.Focused)
                {    
                    FlashWindow(this.Handle, true);
                }

            }
            catch
            { }
        }


        #region IManagedForm<string> 成员

        /// <summary>
        /// The form manager looks up this window by the remote USERID.
        /// </summary>
        public string FormID
        {
            get { return this.USERID; }
        }

        #endregion

        private void closeHistoryPictureBox_Click(object sender, EventArgs e)
        {
            // Same hide branch as the history toggle in ChatTool_ButtonClick, including the
            // 200-pixel shrink, so the two must change together.
            if (panel4.Visible)
            {
                panel2.Visible = true;
                panel4.Visible = false;
                panel1.Width = panel1.Width - 200;
                this.Width = this.Width - 200;
                this.showtext.Clear();
            }
        }

        /// <summary>
        /// Disposes the designer's component container along with the form.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the layout: draggable top and bottom strips, a right column (panel1) holding the
        /// picture panel (panel2) and the initially hidden history panel (panel4), and the chat
        /// control filling the remainder; the order in which docked controls are added decides
        /// their placement.
        /// </summary>
        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(CMain));
            this.bottomPanel = new CCWin.SkinControl.SkinPanel();
            this.sendButton = new CCWin.SkinControl.SkinButton();
            this.sendMenuButton = new CCWin.SkinControl.SkinButton();
            this.sendMenu = new CCWin.SkinControl.SkinContextMenuStrip();
            this.enterSendItem = new ToolStripMenuItem();
            this.menuSeparator = new ToolStripSeparator();
            this.ctrlEnterSendItem = new ToolStripMenuItem();
            this.closeButton = new CCWin.SkinControl.SkinButton();
            this.titleLabel = new CCWin.SkinControl.SkinLabel();
            this.topPanel = new CCWin.SkinControl.SkinPanel();
            this.headPanel = new CCWin.SkinControl.SkinPanel();
            this.fontDialog = new FontDialog();
            this.pictureBox2 = new PictureBox();
            this.pictureBox1 = new PictureBox();
            this.panel1 = new Panel();
            this.panel2 = new Panel();
            this.panel4 = new Panel();
            this.showtext = new AgileRichTextBox();
            this.panel3 = new Panel();
            this.closeHistoryPictureBox = new PictureBox();
            this.textChatControl = new TextChatControl();
            this.bottomPanel.SuspendLayout();
            this.sendMenu.SuspendLayout();
            ((ISupportInitialize)(this.pictureBox2)).BeginInit();
            ((ISupportInitialize)(this.pictureBox1)).BeginInit();
            this.panel1.SuspendLayout();
            this.panel2.SuspendLayout();
            this.panel4.SuspendLayout();
            this.panel3.SuspendLayout();
            ((ISupportInitialize)(this.closeHistoryPictureBox)).BeginInit();
            this.SuspendLayout();
            // 
            // bottomPanel
            // 
            this.bottomPanel.BackColor = Color.Transparent;
            this.bottomPanel.Controls.Add(this.sendButton);
            this.bottomPanel.Controls.Add(this.sendMenuButton);
            this.bottomPanel.Controls.Add(this.closeButton);
            this.bottomPanel.ControlState = CCWin.SkinClass.ControlState.Normal;
            this.bottomPanel.Dock = DockStyle.Bottom;
            this.bottomPanel.DownBack = null;
            this.bottomPanel.Location = new Point(4, 477);
            this.bottomPanel.MouseBack = null;
            this.bottomPanel.Name = "bottomPanel";
            this.bottomPanel.NormlBack = null;
            this.bottomPanel.Size = new Size(385, 35);
            this.bottomPanel.TabIndex = 138;
            this.bottomPanel.MouseDown += new MouseEventHandler(this.bottomPanel_MouseDown);
            // 
            // sendButton
            // 
            this.sendButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.sendButton.BackColor = Color.Transparent;
            this.sendButton.BaseColor = Color.FromArgb(128, 208, 255);
            this.sendButton.ControlState = CCWin.SkinClass.ControlState.Normal;
            this.sendButton.DownBack = (Image)resources.GetObject("sendButton.DownBack");
            this.sendButton.DrawType = CCWin.SkinControl.DrawStyle.Img;
            this.sendButton.Font = new Font("微软雅黑", 9F, FontStyle.Regular, GraphicsUnit.Point, 134);
            this.sendButton.Location = new Point(301, 6);
            this.sendButton.Margin = new Padding(0);
            this.sendButton.MouseBack = (Image)resources.GetObject("sendButton.MouseBack");
            this.sendButton.Name = "sendButton";
            this.sendButton.NormlBack = (Image)resources.GetObject("sendButton.NormlBack");
            this.sendButton.Size = new Size(61, 24);
            this.sendButton.TabIndex = 128;
            this.sendButton.Text = "发送";
            this.sendButton.UseVisualStyleBackColor = false;
            this.sendButton.Click += new EventHandler(this.sendButton_Click);
            // 
            // sendMenuButton
            // 
            this.sendMenuButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.sendMenuButton.BackColor = Color.Transparent;
            this.sendMenuButton.BaseColor = Color.FromArgb(128, 208, 255);
            this.sendMenuButton.ContextMenuStrip = this.sendMenu;
            this.sendMenuButton.ControlState = CCWin.SkinClass.ControlState.Normal;
            this.sendMenuButton.DownBack = (Image)resources.GetObject("sendMenuButton.DownBack");
            this.sendMenuButton.DrawType = CCWin.SkinControl.DrawStyle.Img;
            this.sendMenuButton.Location = new Point(362, 6);
            this.sendMenuButton.Margin = new Padding(0);
            this.sendMenuButton.MouseBack = (Image)resources.GetObject("sendMenuButton.MouseBack");
            this.sendMenuButton.Name = "sendMenuButton";
            this.sendMenuButton.NormlBack = (Image)resources.GetObject("sendMenuButton.NormlBack");
            this.sendMenuButton.Size = new Size(20, 24);
            this.sendMenuButton.TabIndex = 129;
            this.sendMenuButton.TextAlign = ContentAlignment.MiddleLeft;
            this.sendMenuButton.UseVisualStyleBackColor = false;
            // 
            // sendMenu
            // 
            this.sendMenu.Arrow = Color.Gray;
            this.sendMenu.Back = Color.White;
            this.sendMenu.BackRadius = 4;
            this.sendMenu.Base = Color.FromArgb(105, 200, 254);
            this.sendMenu.DropDownImageSeparator = Color.FromArgb(197, 197, 197);
            this.sendMenu.Fore = Color.Black;
            this.sendMenu.HoverFore = Color.White;
            this.sendMenu.ImageScalingSize = new Size(11, 11);
            this.sendMenu.ItemAnamorphosis = false;
            this.sendMenu.ItemBorder = Color.FromArgb(60, 148, 212);
            this.sendMenu.ItemBorderShow = false;
            this.sendMenu.ItemHover = Color.FromArgb(60, 148, 212);
            this.sendMenu.ItemPressed = Color.FromArgb(60, 148, 212);
            this.sendMenu.ItemRadius = 4;
            this.sendMenu.ItemRadiusStyle = CCWin.SkinClass.RoundStyle.None;
            this.sendMenu.Items.AddRange(new ToolStripItem[] {
            this.enterSendItem,
            this.menuSeparator,
            this.ctrlEnterSendItem});
            this.sendMenu.ItemSplitter = Color.FromArgb(197, 197, 197);
            this.sendMenu.Name = "sendMenu";
            this.sendMenu.RadiusStyle = CCWin.SkinClass.RoundStyle.All;
            this.sendMenu.Size = new Size(155, 54);
            this.sendMenu.TitleAnamorphosis = false;
            this.sendMenu.TitleColor = Color.FromArgb(209, 228, 236);
            this.sendMenu.TitleRadius = 4;
            this.sendMenu.TitleRadiusStyle = CCWin.SkinClass.RoundStyle.All;
            // 
            // enterSendItem
            // 
            this.enterSendItem.Name = "enterSendItem";
            this.enterSendItem.Size = new Size(154, 22);
            this.enterSendItem.Text = "按Enter键发送消息";
            this.enterSendItem.Click += new EventHandler(this.enterSendItem_Click);
            // 
            // menuSeparator
            // 
            this.menuSeparator.Name = "menuSeparator";
            this.menuSeparator.Size = new Size(151, 6);
            // 
            // ctrlEnterSendItem
            // 
            this.ctrlEnterSendItem.Name = "ctrlEnterSendItem";
            this.ctrlEnterSendItem.Size = new Size(154, 22);
            this.ctrlEnterSendItem.Text = "按Ctrl+Enter键发送消息";
            this.ctrlEnterSendItem.Click += new EventHandler(this.ctrlEnterSendItem_Click);
            // 
            // closeButton
            // 
            this.closeButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.closeButton.BackColor = Color.Transparent;
            this.closeButton.BaseColor = Color.FromArgb(128, 208, 255);
            this.closeButton.ControlState = CCWin.SkinClass.ControlState.Normal;
            this.closeButton.DialogResult = DialogResult.Cancel;
            this.closeButton.DownBack = (Image)resources.GetObject("closeButton.DownBack");
            this.closeButton.DrawType = CCWin.SkinControl.DrawStyle.Img;
            this.closeButton.Font = new Font("微软雅黑", 9F, FontStyle.Regular, GraphicsUnit.Point, 134);
            this.closeButton.Location = new Point(229, 6);
            this.closeButton.MouseBack = (Image)resources.GetObject("closeButton.MouseBack");
            this.closeButton.Name = "closeButton";
            this.closeButton.NormlBack = (Image)resources.GetObject("closeButton.NormlBack");
            this.closeButton.Size = new Size(69, 24);
            this.closeButton.TabIndex = 127;
            this.closeButton.Text = "关闭";
            this.closeButton.UseVisualStyleBackColor = false;
            this.closeButton.Click += new EventHandler(this.closeButton_Click);
            // 
            // titleLabel
            // 
            this.titleLabel.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this.titleLabel.ArtTextStyle = CCWin.SkinControl.ArtTextStyle.Anamorphosis;
            this.titleLabel.AutoSize = true;
            this.titleLabel.BackColor = Color.Transparent;
            this.titleLabel.BorderColor = Color.White;
            this.titleLabel.BorderSize = 0;
            this.titleLabel.Cursor = Cursors.Hand;
            this.titleLabel.Font = new Font("微软雅黑", 14.25F, FontStyle.Regular, GraphicsUnit.Point, 134);
            this.titleLabel.ForeColor = Color.White;
            this.titleLabel.Location = new Point(66, 7);
            this.titleLabel.Name = "titleLabel";
            this.titleLabel.Size = new Size(88, 25);
            this.titleLabel.TabIndex = 131;
            this.titleLabel.Text = "聊天窗口";
            // 
            // topPanel
            // 
            this.topPanel.BackColor = Color.Transparent;
            this.topPanel.ControlState = CCWin.SkinClass.ControlState.Normal;
            this.topPanel.Dock = DockStyle.Top;
            this.topPanel.DownBack = null;
            this.topPanel.Location = new Point(4, 28);
            this.topPanel.MouseBack = null;
            this.topPanel.Name = "topPanel";
            this.topPanel.NormlBack = null;
            this.topPanel.Size = new Size(535, 32);
            this.topPanel.TabIndex = 141;
            this.topPanel.MouseDown += new MouseEventHandler(this.topPanel_MouseDown);
            // 
            // headPanel
            // 
            this.headPanel.BackColor = Color.Transparent;
            this.headPanel.BackgroundImage = (Image)resources.GetObject("headPanel.BackgroundImage");
            this.headPanel.BackgroundImageLayout = ImageLayout.Stretch;
            this.headPanel.ControlState = CCWin.SkinClass.ControlState.Normal;
            this.headPanel.DownBack = null;
            this.headPanel.Location = new Point(7, 5);
            this.headPanel.Margin = new Padding(0);
            this.headPanel.MouseBack = null;
            this.headPanel.Name = "headPanel";
            this.headPanel.NormlBack = null;
            this.headPanel.Radius = 5;
            this.headPanel.Size = new Size(52, 47);
            this.headPanel.TabIndex = 6;
            // 
            // pictureBox2
            // 
            this.pictureBox2.BackColor = Color.White;
            this.pictureBox2.Dock = DockStyle.Top;
            this.pictureBox2.ErrorImage = Properties.Resources._default;
            this.pictureBox2.Image = Properties.Resources._default;
            this.pictureBox2.InitialImage = Properties.Resources._default;
            this.pictureBox2.Location = new Point(0, 0);
            this.pictureBox2.Name = "pictureBox2";
            this.pictureBox2.Size = new Size(150, 205);
            this.pictureBox2.SizeMode = PictureBoxSizeMode.CenterImage;
            this.pictureBox2.TabIndex = 0;
            this.pictureBox2.TabStop = false;
            // 
            // pictureBox1
            // 
            this.pictureBox1.BackColor = Color.White;
            this.pictureBox1.Dock = DockStyle.Bottom;
            this.pictureBox1.ErrorImage = Properties.Resources._default;
            this.pictureBox1.Image = Properties.Resources._default;
            this.pictureBox1.InitialImage = Properties.Resources._default;
            this.pictureBox1.Location = new Point(0, 247);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new Size(150, 205);
            this.pictureBox1.SizeMode = PictureBoxSizeMode.CenterImage;
            this.pictureBox1.TabIndex = 0;
            this.pictureBox1.TabStop = false;
            // 
            // panel1
            // 
            this.panel1.BackColor = Color.Transparent;
            this.panel1.Controls.Add(this.panel2);
            this.panel1.Controls.Add(this.panel4);
            this.panel1.Dock = DockStyle.Right;
            this.panel1.Location = new Point(389, 60);
            this.panel1.Name = "panel1";
            this.panel1.Size = new Size(150, 452);
            this.panel1.TabIndex = 142;
            // 
            // panel2
            // 
            this.panel2.BackColor = Color.Transparent;
            this.panel2.Controls.Add(this.pictureBox1);
            this.panel2.Controls.Add(this.pictureBox2);
            this.panel2.Dock = DockStyle.Fill;
            this.panel2.Location = new Point(0, 0);
            this.panel2.Name = "panel2";
            this.panel2.Size = new Size(150, 452);
            this.panel2.TabIndex = 1;
            // 
            // panel4
            // 
            this.panel4.Controls.Add(this.showtext);
            this.panel4.Controls.Add(this.panel3);
            this.panel4.Dock = DockStyle.Fill;
            this.panel4.Location = new Point(0, 0);
            this.panel4.Name = "panel4";
            this.panel4.Size = new Size(150, 452);
            this.panel4.TabIndex = 1;
            this.panel4.Visible = false;
            // 
            // showtext
            // 
            this.showtext.BackColor = Color.White;
            this.showtext.BorderStyle = BorderStyle.None;
            this.showtext.Dock = DockStyle.Fill;
            this.showtext.Location = new Point(0, 19);
            this.showtext.Name = "showtext";
            this.showtext.ReadOnly = true;
            this.showtext.Size = new Size(150, 433);
            this.showtext.TabIndex = 10;
            this.showtext.Text = "";
            // 
            // panel3
            // 
            this.panel3.BackgroundImage = Properties.Resources.消息记录背景;
            this.panel3.Controls.Add(this.closeHistoryPictureBox);
            this.panel3.Dock = DockStyle.Top;
            this.panel3.Location = new Point(0, 0);
            this.panel3.Name = "panel3";
            this.panel3.Size = new Size(150, 19);
            this.panel3.TabIndex = 11;
            // 
            // closeHistoryPictureBox
            // 
            this.closeHistoryPictureBox.BackColor = Color.Transparent;
            this.closeHistoryPictureBox.Cursor = Cursors.Hand;
            this.closeHistoryPictureBox.Dock = DockStyle.Right;
            this.closeHistoryPictureBox.ErrorImage = Properties.Resources.叉号;
            this.closeHistoryPictureBox.Image = Properties.Resources.叉号;
            this.closeHistoryPictureBox.Location = new Point(130, 0);
            this.closeHistoryPictureBox.Name = "closeHistoryPictureBox";
            this.closeHistoryPictureBox.Size = new Size(20, 19);
            this.closeHistoryPictureBox.SizeMode = PictureBoxSizeMode.CenterImage;
            this.closeHistoryPictureBox.TabIndex = 0;
            this.closeHistoryPictureBox.TabStop = false;
            this.closeHistoryPictureBox.Click += new EventHandler(this.closeHistoryPictureBox_Click);
            // 
            // textChatControl
            // 
            this.textChatControl.BackColor = Color.Transparent;
            this.textChatControl.Dock = DockStyle.Fill;
            this.textChatControl.Location = new Point(4, 60);
            this.textChatControl.Name = "textChatControl";
            this.textChatControl.Padding = new Padding(0, 0, 2, 0);
            this.textChatControl.Size = new Size(385, 417);
            this.textChatControl.TabIndex = 0;
            // 
            // CMain
            // 
            this.AcceptButton = this.sendButton;
            this.AutoScaleDimensions = new SizeF(6F, 12F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.BackgroundImage = Properties.Resources.定稿登录背景;
            this.BackgroundImageLayout = ImageLayout.Stretch;
            this.ClientSize = new Size(543, 516);
            this.CloseDownBack = Properties.Resources.btn_close_down;
            this.CloseMouseBack = Properties.Resources.btn_close_highlight;
            this.CloseNormlBack = Properties.Resources.btn_close_disable;
            this.Controls.Add(this.textChatControl);
            this.Controls.Add(this.bottomPanel);
            this.Controls.Add(this.panel1);
            this.Controls.Add(this.titleLabel);
            this.Controls.Add(this.headPanel);
            this.Controls.Add(this.topPanel);
            this.Icon = (Icon)resources.GetObject("$this.Icon");
            this.MaxDownBack = Properties.Resources.btn_max_down;
            this.MaxMouseBack = Properties.Resources.btn_max_highlight;
            this.MaxNormlBack = Properties.Resources.btn_max_normal;
            this.MiniDownBack = Properties.Resources.btn_mini_down;
            this.MiniMouseBack = Properties.Resources.btn_mini_highlight;
            this.MinimumSize = new Size(543, 516);
            this.MiniNormlBack = Properties.Resources.btn_mini_normal;
            this.Name = "CMain";
            this.RestoreDownBack = Properties.Resources.btn_restore_down;
            this.RestoreMouseBack = Properties.Resources.btn_restore_highlight;
            this.RestoreNormlBack = Properties.Resources.btn_restore_normal;
            this.ShowDrawIcon = false;
            this.StartPosition = FormStartPosition.CenterScreen;
            this.SysBottomDown = Properties.Resources.AIO_SetBtn_down;
            this.SysBottomMouse = Properties.Resources.AIO_SetBtn_highlight;
            this.SysBottomNorml = Properties.Resources.AIO_SetBtn_highlight_normal;
            this.FormClosing += new FormClosingEventHandler(this.CMain_FormClosing);
            this.Load += new EventHandler(this.CMain_Load);
            this.bottomPanel.ResumeLayout(false);
            this.sendMenu.ResumeLayout(false);
            ((ISupportInitialize)(this.pictureBox2)).EndInit();
            ((ISupportInitialize)(this.pictureBox1)).EndInit();
            this.panel1.ResumeLayout(false);
            this.panel2.ResumeLayout(false);
            this.panel4.ResumeLayout(false);
            this.panel3.ResumeLayout(false);
            ((ISupportInitialize)(this.closeHistoryPictureBox)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

    }
}
