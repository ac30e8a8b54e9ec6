/*
 * Dialog where the user types an announcement and submits it for the current user via
 * UserSerLis.GongGao. On a result of 1 it copies the text into the owning QCMain's text box, if
 * Qcmain was set, and closes.
 */
using System;

using System.Windows.Forms;
using Costom;
using CCWin;
using System.ComponentModel;
using CCWin.SkinControl;
using CCWin.SkinClass;
using System.Drawing;
using SelSayChat.Properties;

namespace SelSayChat
{
    public class GongGao : CCSkinMain
    {
        /// <summary>
        /// Set by the caller before showing; if left null, no main window is updated.
        /// </summary>
        public QCMain Qcmain;

        private IContainer components;
        private SkinPanel skinPanel1;
        private SkinButton skinButton1;
        private SkinTextBox skinTextBox1;
        
        

        public GongGao()
        {
            this.Qcmain = null;
            this.components = null;
            this.InitializeComponent();
        }


        private void skinButton1_Click(object sender, EventArgs e)
        {
           // Any result other than 1 is reported as an all-spaces rejection.
           int i=    Costom.StaticTool.UserSerLis.GongGao(SelfTol.Tools.User_ID, skinTextBox1.SkinTxt.Text);
           if (i == 1)
           {
            if (this.Qcmain!= null)
            {
                this.Qcmain.skinTextBox1.SkinTxt.Text = this.skinTextBox1.SkinTxt.Text;
            }
            // Closes only on success, so after a rejection the user can edit and retry.
            base.Close();
            }
            else
            {
                MessageBox.Show("公告不能全是空格!");

            }
        }
        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }
        /// <summary>
        /// Equal minimum and maximum sizes fix the dialog at 290x350.
        /// </summary>
        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(GongGao));
            this.skinPanel1 = new SkinPanel();
            this.skinButton1 = new SkinButton();
            this.skinTextBox1 = new SkinTextBox();
            this.skinTextBox1.SuspendLayout();
            base.SuspendLayout();
            this.skinPanel1.BackColor = Color.Transparent;
            this.skinPanel1.BackgroundImage = (Image) resources.GetObject("skinPanel1.BackgroundImage");
            this.skinPanel1.BackgroundImageLayout = ImageLayout.Stretch;
            this.skinPanel1.ControlState = ControlState.Normal;
            this.skinPanel1.DownBack = null;
            this.skinPanel1.Location = new Point(3, 3);
            this.skinPanel1.Margin = new Padding(0);
            this.skinPanel1.MouseBack = null;
            this.skinPanel1.Name = "skinPanel1";
            this.skinPanel1.NormlBack = null;
            this.skinPanel1.Radius = 5;
            this.skinPanel1.Size = new Size(0x27, 0x27);
            this.skinPanel1.TabIndex = 6;
            this.skinButton1.BackColor = Color.Transparent;
            this.skinButton1.BaseColor = Color.FromArgb(0x7e, 190, 180);
            this.skinButton1.ControlState = ControlState.Normal;
            this.skinButton1.DownBack = null;
            this.skinButton1.ForeColor = Color.Black;
            this.skinButton1.Location = new Point(0xe4, 0x135);
            this.skinButton1.MouseBack = null;
            this.skinButton1.Name = "btnOK";
            this.skinButton1.NormlBack = null;
            this.skinButton1.Size = new Size(40, 0x17);
            this.skinButton1.TabIndex = 9;
            this.skinButton1.Text = "确定";
            this.skinButton1.UseVisualStyleBackColor = false;
            this.skinButton1.Click += new EventHandler(this.skinButton1_Click);
            this.skinTextBox1.BackColor = Color.Transparent;
            this.skinTextBox1.Icon = null;
            this.skinTextBox1.IconIsButton = false;
            this.skinTextBox1.IconMouseState = ControlState.Normal;
            this.skinTextBox1.Location = new Point(0x3f, 0x5e);
            this.skinTextBox1.Margin = new Padding(0);
            this.skinTextBox1.MinimumSize = new Size(0x1c, 0x1c);
            this.skinTextBox1.MouseBack = null;
            this.skinTextBox1.MouseState = ControlState.Normal;
            this.skinTextBox1.Name = "tbInpuName";
            this.skinTextBox1.NormlBack = null;
            this.skinTextBox1.Padding = new Padding(5);
            this.skinTextBox1.Size = new Size(0x9f, 0x9b);
            this.skinTextBox1.SkinTxt.BorderStyle = BorderStyle.None;
            this.skinTextBox1.SkinTxt.Dock = DockStyle.Fill;
            this.skinTextBox1.SkinTxt.Font = new Font("微软雅黑", 9.75f);
            this.skinTextBox1.SkinTxt.Location = new Point(5, 5);
            this.skinTextBox1.SkinTxt.Multiline = true;
            this.skinTextBox1.SkinTxt.Name = "BaseText";
            this.skinTextBox1.SkinTxt.Size = new Size(0x95, 0x91);
            this.skinTextBox1.SkinTxt.TabIndex = 0;
            this.skinTextBox1.SkinTxt.WaterColor = Color.FromArgb(0x7f, 0x7f, 0x7f);
            this.skinTextBox1.SkinTxt.WaterText = "";
            this.skinTextBox1.TabIndex = 10;
            base.AutoScaleDimensions = new SizeF(6f, 12f);
            base.AutoScaleMode = AutoScaleMode.Font;
            base.Back = Resources.发布公告背景;
            base.ClientSize = new Size(290, 350);
            base.CloseDownBack = Resources.btn_close_down;
            base.CloseMouseBack = Resources.btn_close_highlight;
            base.CloseNormlBack = Resources.btn_close_disable;
            base.Controls.Add(this.skinTextBox1);
            base.Controls.Add(this.skinButton1);
            base.Controls.Add(this.skinPanel1);
            base.Icon = (Icon) resources.GetObject("$this.Icon");
            base.MaxDownBack = Resources.btn_max_down;
            base.MaximizeBox = false;
            this.MaximumSize = new Size(290, 350);
            base.MaxMouseBack = Resources.btn_max_highlight;
            base.MaxNormlBack = Resources.btn_max_normal;
            base.MiniDownBack = Resources.btn_mini_down;
            base.MinimizeBox = false;
            base.MiniMouseBack = Resources.btn_mini_highlight;
            this.MinimumSize = new Size(290, 350);
            base.MiniNormlBack = Resources.btn_mini_normal;
            base.Name = "GongGao";
            base.RestoreDownBack = Resources.btn_restore_down;
            base.RestoreMouseBack = Resources.btn_restore_highlight;
            base.RestoreNormlBack = Resources.btn_restore_normal;
            base.ShowDrawIcon = false;
            base.StartPosition = FormStartPosition.CenterScreen;
            base.SysBottomDown = Resources.AIO_SetBtn_down;
            base.SysBottomMouse = Resources.AIO_SetBtn_highlight;
            base.SysBottomNorml = Resources.AIO_SetBtn_highlight_normal;
            this.skinTextBox1.ResumeLayout(false);
            this.skinTextBox1.PerformLayout();
            base.ResumeLayout(false);
        }
    }
}
