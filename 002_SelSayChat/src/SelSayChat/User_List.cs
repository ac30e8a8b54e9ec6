/*
 * A WinForms user control that shows a chat room's members as sub-items of a single group in a
 * ChatListBox and offers a right-click menu for messaging, kicking and granting or revoking admin
 * rights. The first OnLineUser call stores the room id, owner name and room type, then loads the
 * list once from the static user service: login records first, then group members, then online and
 * admin marks. Later service pushes update names, status and admin labels in place. Menu actions
 * call the service, update the selected sub-item and report the outcome through OnButtonClick,
 * which the host receives as a tagged event.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;

namespace SelSayChat
{
	/// <summary>
	/// Every lookup and update goes through Items[0]. Users are matched by DisplayName, while the
	/// user id is kept as a string in each sub-item's Tag.
	/// </summary>
	public class User_List : UserControl
	{
		public User_List()
		{
			this.InitializeComponent();
			// RS provides the head image that addUserOne gives every new sub-item.
			this.RS = new global::_Image.sayimage();
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && this.components != null)
			{
				this.components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Builds one open group holding a blank, offline placeholder sub-item. ListAddPer clears
		/// it when the room loads. Of the four menu items, only the send-message item starts
		/// visible.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new global::System.ComponentModel.Container();
			global::_CUSTOM_CONTROLS._ChatListBox.ChatListItem chatListItem = new global::_CUSTOM_CONTROLS._ChatListBox.ChatListItem();
			global::_CUSTOM_CONTROLS._ChatListBox.ChatListSubItem chatListSubItem = new global::_CUSTOM_CONTROLS._ChatListBox.ChatListSubItem();
			this.contextMenuStrip = new global::System.Windows.Forms.ContextMenuStrip(this.components);
			this.person_Info1 = new global::System.Windows.Forms.ToolStripMenuItem();
			this.mng_Admin = new global::System.Windows.Forms.ToolStripMenuItem();
			this.ctms_AddHome = new global::System.Windows.Forms.ToolStripMenuItem();
			this.cmts_DelAdmin = new global::System.Windows.Forms.ToolStripMenuItem();
			this.chatListBoxMain = new global::_CUSTOM_CONTROLS.ChatListBox();
			this.contextMenuStrip.SuspendLayout();
			base.SuspendLayout();
			global::System.Windows.Forms.ToolStripItemCollection contextItems = this.contextMenuStrip.Items;
			global::System.Windows.Forms.ToolStripItem[] contextItemArray = new global::System.Windows.Forms.ToolStripItem[4];
			contextItemArray[0] = this.person_Info1;
			contextItemArray[1] = this.mng_Admin;
			contextItemArray[2] = this.ctms_AddHome;
			contextItemArray[3] = this.cmts_DelAdmin;
			contextItems.AddRange(contextItemArray);
			this.contextMenuStrip.Name = "contextMenuStrip2";
			this.contextMenuStrip.Size = new global::System.Drawing.Size(125, 92);
			this.person_Info1.Name = "person_Info1";
			this.person_Info1.Size = new global::System.Drawing.Size(124, 22);
			this.person_Info1.Text = "传送消息";
			this.person_Info1.Visible = true;
			this.person_Info1.Click += new global::System.EventHandler(this.ctms_SendMessage_Click);
			this.mng_Admin.Name = "mng_Admin";
			this.mng_Admin.Size = new global::System.Drawing.Size(124, 22);
			this.mng_Admin.Text = "踢出房间";
			this.mng_Admin.Visible = false;
			this.mng_Admin.Click += new global::System.EventHandler(this.ctms_KickOut_Click);
			this.ctms_AddHome.Name = "ctms_AddHome";
			this.ctms_AddHome.Size = new global::System.Drawing.Size(124, 22);
			this.ctms_AddHome.Text = "设为管理员";
			this.ctms_AddHome.Visible = false;
			this.ctms_AddHome.Click += new global::System.EventHandler(this.ctms_M_Admin_Click);
			this.cmts_DelAdmin.Name = "cmts_DelAdmin";
			this.cmts_DelAdmin.Size = new global::System.Drawing.Size(124, 22);
			this.cmts_DelAdmin.Text = "撤销管理员";
			this.cmts_DelAdmin.Visible = false;
			this.cmts_DelAdmin.Click += new global::System.EventHandler(this.ctms_DelAdmin_Click);
			this.chatListBoxMain.BackColor = global::System.Drawing.Color.White;
			this.chatListBoxMain.ContextMenuStrip = this.contextMenuStrip;
			this.chatListBoxMain.Dock = global::System.Windows.Forms.DockStyle.Fill;
			this.chatListBoxMain.ForeColor = global::System.Drawing.Color.Black;
			chatListItem.IsOpen = true;
			chatListSubItem.DisplayName = "";
			chatListSubItem.HeadImage = global::SelSayChat.Properties.Resources._LOGO;
			chatListSubItem.ID = 0;
			chatListSubItem.IpAddress = "";
			chatListSubItem.IsTwinkle = false;
			chatListSubItem.NicName = "";
			chatListSubItem.PersonalMsg = "";
			chatListSubItem.Status = global::_CUSTOM_CONTROLS._ChatListBox.ChatListSubItem.UserStatus.OffLine;
			chatListSubItem.Tag = null;
			chatListSubItem.TcpPort = 0;
			chatListSubItem.UpdPort = 0;
			global::_CUSTOM_CONTROLS._ChatListBox.ChatListItem.ChatListSubItemCollection subItems = chatListItem.SubItems;
			global::_CUSTOM_CONTROLS._ChatListBox.ChatListSubItem[] subItemArray = new global::_CUSTOM_CONTROLS._ChatListBox.ChatListSubItem[1];
			subItemArray[0] = chatListSubItem;
			subItems.AddRange(subItemArray);
			chatListItem.Text = "";
			global::_CUSTOM_CONTROLS.ChatListBox.ChatListItemCollection listItems = this.chatListBoxMain.Items;
			global::_CUSTOM_CONTROLS._ChatListBox.ChatListItem[] listItemArray = new global::_CUSTOM_CONTROLS._ChatListBox.ChatListItem[1];
			listItemArray[0] = chatListItem;
			listItems.AddRange(listItemArray);
			this.chatListBoxMain.Location = new global::System.Drawing.Point(0, 0);
			this.chatListBoxMain.Name = "chatListBoxMain";
			this.chatListBoxMain.ScrollArrowBackColor = global::System.Drawing.Color.MediumSeaGreen;
			this.chatListBoxMain.ScrollSliderDefaultColor = global::System.Drawing.Color.MediumSeaGreen;
			this.chatListBoxMain.ScrollSliderDownColor = global::System.Drawing.Color.MediumSeaGreen;
			this.chatListBoxMain.Size = new global::System.Drawing.Size(246, 495);
			this.chatListBoxMain.TabIndex = 0;
			this.chatListBoxMain.Text = "在线用户";
			this.chatListBoxMain.Click += new global::System.EventHandler(this.chatListBox1_Click);
			this.chatListBoxMain.MouseClick += new global::System.Windows.Forms.MouseEventHandler(this.chatListBoxMain_MouseClick);
			base.AutoScaleDimensions = new global::System.Drawing.SizeF(6f, 12f);
			base.AutoScaleMode = global::System.Windows.Forms.AutoScaleMode.Font;
			base.Controls.Add(this.chatListBoxMain);
			base.Name = "User_List";
			base.Size = new global::System.Drawing.Size(246, 495);
			this.contextMenuStrip.ResumeLayout(false);
			base.ResumeLayout(false);
		}

		/// <summary>
		/// Raised with the tags "touserid", "adminUser", "deleteAdmin" and "exitRoomUser". It is
		/// invoked without a null check, so every call site runs it inside a catch.
		/// </summary>
		public event User_List.MyControlEventHandler OnButtonClick;

		/// <summary>
		/// Returns the same field that loginRoom and the menu handlers pass to the service as the
		/// room owner.
		/// </summary>
		public string UserName
		{
			get
			{
				return this.roomOwnerName;
			}
			set
			{
				this.roomOwnerName = value;
			}
		}

		public string QUSer_ID
		{
			get
			{
				return this.QHome_ID;
			}
			set
			{
				this.QHome_ID = value;
			}
		}

		public void OnLineUser(string roomID, string roomOwnerName, string _type)
		{
			// These fields are assigned before the flag check, so loginRoom reads the newest id, name
			// and room type.
			this.roomID = roomID;
			this.roomOwnerName = roomOwnerName;
			this.current_home_type = _type;
			if (!this.joinIsOk)
			{
				this.joinIsOk = true;
				// loginRoom fills the list on the calling (UI) thread. Once joinIsOk is set, later
				// calls only overwrite the three fields above, and nothing shown ever resets the flag.
				this.loginRoom();
			}
		}

		/// <summary>
		/// User returns "" when no Tag matches the id, and only then is the user added, with
		/// nicName "0" and no admin label. addUserOne still skips a name that is already listed.
		/// </summary>
		public void UpdateLineUser(string id, string name)
		{
			if (this.User(id).Equals(""))
			{
				this.addUserOne(name, "0", id, "", true, "");
			}
		}

		private void loginRoom()
		{
			try
			{
				if (Costom.StaticTool.UserSerLis != null)
				{
					if (this.current_home_type.Equals("公开"))
					{
						// In a room of type "公开", login records are read with "访客" as the second
						// argument; any other type passes an empty string.
						this.ListAddPer(Costom.StaticTool.UserSerLis.ReadLogin(this.roomID, "访客"));
					}
					else
					{
						this.ListAddPer(Costom.StaticTool.UserSerLis.ReadLogin(this.roomID, ""));
					}
					ArrayList groupUser = Costom.StaticTool.UserSerLis.GetGroupUser(this.roomID);
					if (groupUser != null)
					{
						for (int i = 0; i < groupUser.Count; i++)
						{
							// Group entries have the form "id|name"; entries with any other number
							// of fields are ignored. The owner is added with the "管理员" nicName.
							string[] parts = groupUser[i].ToString().Split(new char[]
							{
								'|'
							});
							if (parts.Length == 2)
							{
								if (parts[1].Equals(this.roomOwnerName))
								{
									this.addUserOne(parts[1], "管理员", parts[0], "", true, "");
								}
								else
								{
									this.addUserOne(parts[1], "在线用户", parts[0], "", true, "");
								}
							}
						}
					}
					// These run after the list is filled: the names in Friends are marked online,
					// then admin labels are applied from the service.
					this.OnLineUser(this.Friends);
					this.getAdmin();
				}
			}
			catch
			{
			}
		}

		private void getAdmin()
		{
			// The owner name, not the room id, is the key for the admin lookup.
			this.OnAdminUser(Costom.StaticTool.UserSerLis.ReadRoomAdmin(this.roomOwnerName));
		}

		/// <summary>
		/// Any name in userList gets the "管理员" label. The check for the current user sits inside
		/// the loop, so it only shows the kick item when the list has at least one sub-item.
		/// </summary>
		public void OnAdminUser(ArrayList userList)
		{
			try
			{
				for (int i = 0; i < this.chatListBoxMain.Items[0].SubItems.Count; i++)
				{
					if (userList.Contains(this.chatListBoxMain.Items[0].SubItems[i].DisplayName))
					{
						this.chatListBoxMain.Items[0].SubItems[i].PersonalMsg = "管理员";
					}
					if (userList.Contains(SelfTol.Tools.USER_NAME))
					{
						this.mng_Admin.Visible = true;
					}
				}
			}
			catch
			{
			}
		}

		/// <summary>
		/// Unlike OnAdminUser, this has no try/catch, so a null userList or empty Items throws to
		/// the caller.
		/// </summary>
		public void OnDeleteAdminUser(ArrayList userList)
		{
			for (int i = 0; i < this.chatListBoxMain.Items[0].SubItems.Count; i++)
			{
				if (userList.Contains(this.chatListBoxMain.Items[0].SubItems[i].DisplayName))
				{
					this.chatListBoxMain.Items[0].SubItems[i].PersonalMsg = "";
				}
				if (userList.Contains(SelfTol.Tools.USER_NAME))
				{
					this.mng_Admin.Visible = false;
				}
			}
		}

		/// <summary>
		/// Compares each name against every sub-item, so all sub-items with that DisplayName are
		/// marked online. Names that match nothing are ignored.
		/// </summary>
		public void OnLineUser(List<string> userList)
		{
			try
			{
				for (int i = 0; i < userList.Count; i++)
				{
					string name = userList[i];
					for (int j = 0; j < this.chatListBoxMain.Items[0].SubItems.Count; j++)
					{
						if (this.chatListBoxMain.Items[0].SubItems[j].DisplayName == name)
						{
							this.chatListBoxMain.Items[0].SubItems[j].Status = _CUSTOM_CONTROLS._ChatListBox.ChatListSubItem.UserStatus.OnLine;
						}
					}
				}
			}
			catch
			{
			}
		}

		public void OfflineUser(List<string> userList)
		{
			try
			{
				for (int i = 0; i < userList.Count; i++)
				{
					string name = userList[i];
					for (int j = 0; j < this.chatListBoxMain.Items[0].SubItems.Count; j++)
					{
						if (this.chatListBoxMain.Items[0].SubItems[j].DisplayName == name)
						{
							this.chatListBoxMain.Items[0].SubItems[j].Status = _CUSTOM_CONTROLS._ChatListBox.ChatListSubItem.UserStatus.OffLine;
						}
					}
				}
			}
			catch
			{
			}
		}

		/// <summary>
		/// Clears the group first, so the list mirrors only the records from this call. Each record
		/// is "id|displayName|personalMsg|nicName|bool|photo". For example,
		/// "7|alice|hi|在线用户|True|a.png" adds alice with Tag "7". bool.Parse throws on any other
		/// text, and this aborts the rest of loginRoom through its catch.
		/// </summary>
		private void ListAddPer(ArrayList userList)
		{
			this.chatListBoxMain.Items[0].SubItems.Clear();
			for (int i = 0; i < userList.Count; i++)
			{
				string[] parts = userList[i].ToString().Split(new char[]
				{
					'|'
				});
				if (parts.Length == 6)
				{
					this.addUserOne(parts[1], parts[3], parts[0], parts[2], bool.Parse(parts[4]), parts[5]);
				}
			}
		}

		private void addUserOne(string displayName, string nicName, string _userID, string _personMsg, bool _joinIsok, string photoName)
		{
			try
			{
				// A duplicate display name is skipped, so the first record for a name wins.
				if (!this.ifUser(displayName))
				{
					global::_CUSTOM_CONTROLS._ChatListBox.ChatListSubItem chatListSubItem = new global::_CUSTOM_CONTROLS._ChatListBox.ChatListSubItem();
					chatListSubItem.DisplayName = displayName;
					chatListSubItem.PersonalMsg = _personMsg;
					chatListSubItem.NicName = nicName;
					chatListSubItem.Tag = _userID;
					// Only a "超级管理员" nicName or the current user starts online; everyone else
					// waits for OnLineUser.
					if (nicName.Equals("超级管理员") || displayName.Equals(SelfTol.Tools.USER_NAME))
					{
						chatListSubItem.Status = _CUSTOM_CONTROLS._ChatListBox.ChatListSubItem.UserStatus.OnLine;
					}
					else
					{
						chatListSubItem.Status = _CUSTOM_CONTROLS._ChatListBox.ChatListSubItem.UserStatus.OffLine;
					}
					chatListSubItem.HeadImage = this.RS.LOGO.Image;
					this.chatListBoxMain.Items[0].SubItems.Add(chatListSubItem);
				}
			}
			catch
			{
			}
		}

		/// <summary>
		/// Returns the DisplayName of the last sub-item whose Tag equals uid, or "" if none
		/// matches. A null Tag ends the search through the catch and keeps whatever was found so
		/// far.
		/// </summary>
		public string User(string uid)
		{
			string displayName = "";
			try
			{
				if (this.chatListBoxMain.Items.Count > 0)
				{
					for (int i = 0; i < this.chatListBoxMain.Items[0].SubItems.Count; i++)
					{
						string tagText = this.chatListBoxMain.Items[0].SubItems[i].Tag.ToString();
						if (tagText.Equals(uid))
						{
							displayName = this.chatListBoxMain.Items[0].SubItems[i].DisplayName;
						}
					}
				}
			}
			catch
			{
			}
			return displayName;
		}

		/// <summary>
		/// Uses exact, case-sensitive string equality on DisplayName.
		/// </summary>
		public bool ifUser(string NAME)
		{
			bool result = false;
			try
			{
				if (this.chatListBoxMain.Items.Count > 0)
				{
					for (int i = 0; i < this.chatListBoxMain.Items[0].SubItems.Count; i++)
					{
						if (this.chatListBoxMain.Items[0].SubItems[i].DisplayName.Equals(NAME))
						{
							result = true;
						}
					}
				}
			}
			catch
			{
			}
			return result;
		}

		private void ctms_KickOut_Click(object sender, EventArgs e)
		{
			try
			{
				string displayName = this.chatListBoxMain.SelectSubItem.DisplayName;
				string nicName = this.chatListBoxMain.SelectSubItem.NicName;
				// A user with the "未登录" nicName cannot be kicked. Selecting yourself does nothing
				// and shows no message.
				if (nicName.Equals("未登录"))
				{
					MessageBox.Show("对方没有登录");
				}
				else if (!displayName.Equals(SelfTol.Tools.USER_NAME))
				{
					Tool.Event.MyControlEventArgs myControlEventArgs = new Tool.Event.MyControlEventArgs(true, "touserid");
					myControlEventArgs.USER_NAME = displayName;
					// Any count of 1 or more counts as success. The selection's nicName is then
					// changed and the host is told. A missing handler is swallowed by the inner
					// catch, so the confirmation still appears.
					if (Costom.StaticTool.UserSerLis.RoomBlackListUser(this.roomOwnerName, displayName, SelfTol.Tools.USER_NAME) >= 1)
					{
						try
						{
							this.chatListBoxMain.SelectSubItem.NicName = "在线用户";
							this.OnButtonClick(this, myControlEventArgs);
						}
						catch
						{
						}
						MessageBox.Show("此用户被踢出房间,暂不能发送信息");
					}
					else
					{
						MessageBox.Show("数据库错误,没有发送相关语句");
					}
				}
			}
			catch
			{
				MessageBox.Show("操作不成功");
			}
		}

		private void ctms_M_Admin_Click(object sender, EventArgs e)
		{
			try
			{
				// The action proceeds only for a user who is not yet an admin. The label is set
				// before the service call and cleared again if the call fails.
				if (this.chatListBoxMain.SelectSubItem.PersonalMsg.Equals(""))
				{
					this.chatListBoxMain.SelectSubItem.PersonalMsg = "管理员";
					string displayName = this.chatListBoxMain.SelectSubItem.DisplayName;
					Tool.Event.MyControlEventArgs myControlEventArgs = new Tool.Event.MyControlEventArgs(true, "adminUser");
					myControlEventArgs.USER_NAME = displayName;
					// Only an exact return value of 1 counts as success.
					if (Costom.StaticTool.UserSerLis.RoomAdminUser(this.roomOwnerName, displayName, SelfTol.Tools.USER_NAME) == 1)
					{
						try
						{
							this.OnButtonClick(this, myControlEventArgs);
						}
						catch
						{
						}
						MessageBox.Show("已分配权限");
					}
					else
					{
						this.chatListBoxMain.SelectSubItem.PersonalMsg = "";
						MessageBox.Show("数据库错误,没有执行");
					}
				}
			}
			catch
			{
				MessageBox.Show("操作不成功");
			}
		}

		private void ctms_DelAdmin_Click(object sender, EventArgs e)
		{
			try
			{
				if (this.chatListBoxMain.SelectSubItem.PersonalMsg.Equals("管理员"))
				{
					// The label is cleared before the service call and set again if the call
					// returns something other than 1.
					this.chatListBoxMain.SelectSubItem.PersonalMsg = "";
					string displayName = this.chatListBoxMain.SelectSubItem.DisplayName;
					Tool.Event.MyControlEventArgs myControlEventArgs = new Tool.Event.MyControlEventArgs(true, "deleteAdmin");
					myControlEventArgs.USER_NAME = displayName;
					if (Costom.StaticTool.UserSerLis.DeleteRoomAdminUser(this.roomOwnerName, displayName, SelfTol.Tools.USER_NAME) == 1)
					{
						try
						{
							this.OnButtonClick(this, myControlEventArgs);
						}
						catch
						{
						}
						MessageBox.Show("已撤销权限");
					}
					else
					{
						this.chatListBoxMain.SelectSubItem.PersonalMsg = "管理员";
						MessageBox.Show("数据库错误,没有执行");
					}
				}
			}
			catch
			{
				MessageBox.Show("操作不成功");
			}
		}

		private void ctms_SendMessage_Click(object sender, EventArgs e)
		{
			try
			{
				// Only online users can be messaged. The host receives both the user id from Tag
				// and the display name. With nothing selected, SelectSubItem access falls into the
				// catch and its message.
				if (this.chatListBoxMain.SelectSubItem.Status == _CUSTOM_CONTROLS._ChatListBox.ChatListSubItem.UserStatus.OnLine)
				{
					string displayName = this.chatListBoxMain.SelectSubItem.DisplayName;
					string text = this.chatListBoxMain.SelectSubItem.Tag.ToString();
					Tool.Event.MyControlEventArgs myControlEventArgs = new Tool.Event.MyControlEventArgs(true, "exitRoomUser");
					myControlEventArgs.USER_ID = text;
					myControlEventArgs.USER_NAME = displayName;
					this.OnButtonClick(this, myControlEventArgs);
				}
				else
				{
					MessageBox.Show("该用户已经下线");
				}
			}
			catch
			{
				MessageBox.Show("此用户已离开房间。无效操作");
			}
		}

		private void chatListBox1_Click(object sender, EventArgs e)
		{
		}

		/// <summary>
		/// Runs on every click, so the menu reflects the sub-item selected at that moment when it
		/// opens.
		/// </summary>
		private void chatListBoxMain_MouseClick(object sender, MouseEventArgs e)
		{
			try
			{
				// The menu is toggled only when Tools.Role is 2. For any other PersonalMsg value,
				// both items keep their previous visibility.
				if (SelfTol.Tools.Role == 2)
				{
					if (this.chatListBoxMain.SelectSubItem.PersonalMsg.Equals("管理员"))
					{
						this.ctms_AddHome.Visible = false;
						this.cmts_DelAdmin.Visible = true;
					}
					if (this.chatListBoxMain.SelectSubItem.PersonalMsg.Equals(""))
					{
						this.ctms_AddHome.Visible = true;
						this.cmts_DelAdmin.Visible = false;
					}
				}
			}
			catch
			{
			}
		}

		private global::System.ComponentModel.IContainer components;

		private global::_CUSTOM_CONTROLS.ChatListBox chatListBoxMain;

		private global::System.Windows.Forms.ContextMenuStrip contextMenuStrip;

		private global::System.Windows.Forms.ToolStripMenuItem mng_Admin;

		private global::System.Windows.Forms.ToolStripMenuItem ctms_AddHome;

		private global::System.Windows.Forms.ToolStripMenuItem cmts_DelAdmin;

		private global::System.Windows.Forms.ToolStripMenuItem person_Info1;

		private Thread thr_login;

		private string QHome_ID;

		/// <summary>
		/// Guards the single call to loginRoom made from OnLineUser(string, string, string).
		/// </summary>
		private bool joinIsOk;

		private string roomID;

		private string roomOwnerName;

		private string current_home_type;

		private _Image.sayimage RS;

		/// <summary>
		/// Names marked online at the end of loginRoom. The host must fill this list before the
		/// first OnLineUser call for those users to show online.
		/// </summary>
		public List<string> Friends = new List<string>();

		/// <summary>
		/// Handler signature for OnButtonClick. args carries the action tag and the target user.
		/// </summary>
		public delegate void MyControlEventHandler(object sender, Tool.Event.MyControlEventArgs args);
	}
}
