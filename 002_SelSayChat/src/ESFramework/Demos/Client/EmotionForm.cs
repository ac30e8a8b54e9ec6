/*
 * A borderless popup shows 135 GIF emoticons and reports which one was clicked, as a 1-based
 * number, through EmotionClicked. Initialize loads the images from an "Emotion" folder beside the
 * executable into the board. JiaZaiMouse installs a global low-level mouse hook, and Hook_Clear
 * hides the form when the next left-button release falls outside it, then removes the hook. The
 * form also hides on losing focus, after a pick, and when closed, so one instance can be reused.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using System.Drawing;
using ESBasic;
using System.Runtime.InteropServices;
using Costom;
namespace ESFramework.Demos.Client
{
    public class EmotionForm : Form
    {
        /// <summary>
        /// Hook handle from SetWindowsHookEx, which JiaZaiMouse unhooks before replacing.
        /// </summary>
        private int hHook;
        public const int WH_MOUSE_LL = 14;
        public event CbSimpleInt EmotionClicked;


        /// <summary>
        /// Kept in a field so the delegate handed to native code stays referenced, and is not
        /// garbage-collected, while the hook is live.
        /// </summary>
        public Win32Api.HookProc hProc;
        Boolean bFlag = true;
        private IContainer components;
        private ESBasic.Widget.FaceEmotionBoard faceEmotionBoard1;
        private static CbSimpleInt cbDoNothing;

        public EmotionForm()
        {
            this.bFlag = true;
            this.components = null;
            this.InitializeComponent();


            if (EmotionForm.cbDoNothing == null)
                EmotionForm.cbDoNothing = new CbSimpleInt(EmotionForm.DoNothing);
            // A static no-op handler is always subscribed, so EmotionClicked is never null and
            // ctrlEmotionClicked can raise it without a null check.
            this.EmotionClicked += EmotionForm.cbDoNothing;
            this.faceEmotionBoard1.EmotionClicked += new CbSimpleInt(this.ctrlEmotionClicked);
        }

        protected override void OnLostFocus(EventArgs e)
        {
            this.Visible = false;
            base.OnLostFocus(e);
        }

        /// <summary>
        /// 初始化
        /// </summary>
        public void Initialize()
        {
            try
            {
                List<Image> list = new List<Image>();
                // Gives BaseDirectory\Emotion\ with a trailing separator, so the format below
                // yields names like Emotion\1.gif.
                string str = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Emotion") + System.IO.Path.DirectorySeparatorChar;
                // File numbers start at 1 to match the +1 in ctrlEmotionClicked: board index 0 is
                // 1.gif and is reported as 1. A missing or bad file throws, and the empty catch
                // leaves the board uninitialized.
                for (int i = 1; i <= 135; i++)
                {
                    list.Add(Image.FromFile(string.Format("{0}{1}.gif", str, i)));
                }

                this.faceEmotionBoard1.Initialize(list);
                this.faceEmotionBoard1.Refresh();
            }
            catch
            {
            }
        }


        /// <summary>
        /// 鼠标事件
        /// </summary>
        private int Hook_Clear(int nCode, IntPtr wp, IntPtr lp)
        {
            try
            {
                // 514 is the Win32 left-button-up message, so only the release of the left button
                // is handled.
                if (wp.ToInt32() == 514)
                {
                    // lp points to the low-level mouse data, and pt is the cursor position in
                    // screen coordinates.
                    Win32Api.MouseHookStruct m1 = (Win32Api.MouseHookStruct)Marshal.PtrToStructure(lp, typeof(Win32Api.MouseHookStruct));
                    int x = m1.pt.x;
                    int y = m1.pt.y;
                    //判断鼠标位置是否在这个范围，不在这个范围则隐藏
                    if (x > this.Location.X + this.Width || x < this.Location.X)
                    {
                        // The form is top-level, so Location is in screen coordinates too.
                        // Example: at (100,100) with width 428, a click at x=600 exceeds 528 and
                        // hides the form.
                        this.Visible = false;
                    }
                    if (y > this.Location.Y + this.Height || y < this.Location.Y)
                    {
                        this.Visible = false;
                    }
                    // Unhooks after the first release, inside or outside, so each JiaZaiMouse call
                    // covers one click.
                    Win32Api.UnhookWindowsHookEx(this.hHook);
                }
                // Passes the message on so other hooks and windows still receive it.
                return Win32Api.CallNextHookEx(this.hHook, nCode, wp, lp);
            }
            catch
            {
                // On an exception the message is not passed to the next hook.
                return 0;
            }
        }

        public void JiaZaiMouse()
        {
            this.bFlag = true;
            hProc = new Win32Api.HookProc(Hook_Clear);
            Win32Api.UnhookWindowsHookEx(hHook);
            // A null module with thread 0 makes the hook global across the desktop.
            hHook = Win32Api.SetWindowsHookEx(WH_MOUSE_LL, hProc, IntPtr.Zero, 0);
        }

        private void ctrlEmotionClicked(int index)
        {
            // The board index is 0-based, so subscribers receive 1 to 135.
            this.EmotionClicked(index + 1);
            this.Visible = false;
            this.bFlag = false;
        }

        private void EmotionForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Cancelling the close keeps the instance alive; it is only hidden.
            e.Cancel = true;
            this.Visible = false;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.faceEmotionBoard1 = new ESBasic.Widget.FaceEmotionBoard();
            this.SuspendLayout();
            this.faceEmotionBoard1.BackColor = Color.White;
            this.faceEmotionBoard1.CountPerLine = 15;
            this.faceEmotionBoard1.Dock = DockStyle.Fill;
            this.faceEmotionBoard1.ImageLength = 24;
            this.faceEmotionBoard1.Location = new Point(0, 0);
            this.faceEmotionBoard1.Name = "faceEmotionBoard1";
            this.faceEmotionBoard1.Size = new Size(0x1ac, 0x102);
            this.faceEmotionBoard1.Span = 4;
            this.faceEmotionBoard1.TabIndex = 0;
            this.AutoScaleDimensions = new SizeF(6f, 12f);
            this.AutoScaleMode = AutoScaleMode.Font;
            base.ClientSize = new Size(0x1ac, 0x102);
            base.Controls.Add(this.faceEmotionBoard1);
            base.FormBorderStyle = FormBorderStyle.None;
            base.MaximizeBox = false;
            base.MaximumSize = new Size(0x1ac, 0x102);
            base.MinimizeBox = false;
            base.MinimumSize = new Size(0x1ac, 0x102);
            base.Name = "EmotionForm";
            base.ShowInTaskbar = false;
            this.Text = "EmotionForm";
            base.FormClosing += new FormClosingEventHandler(this.EmotionForm_FormClosing);
            this.ResumeLayout(false);
        }

        private static void DoNothing(int index)
        {
        }
    }
}
