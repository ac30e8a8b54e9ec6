/*
 * Chat panel that shows sent and received messages and builds the contract to send. The host calls
 * button_send_Click to take the input as a contract, and calls ShowOtherTextChat to show messages
 * from others. The key handler only clicks SendButton. Emotions travel as "[/N]" text and are
 * recorded by their position when the message is sent.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using ESBasic.Collections;
using ESBasic.Widget;
using ESFramework.Demos.Core;

namespace ESFramework.Demos.Client
{
    /// <summary>
    /// 聊天区：上为对话记录，中为工具栏（表情、抖动、记录），下为输入框.
    /// 表情以"[/N]"写入输入框；工具栏的抖动与记录经ButtonClick交给宿主.
    /// </summary>
    public class TextChatControl : UserControl
    {
        private readonly AgileRichTextBox chatBox = new AgileRichTextBox();
        private readonly RichTextBox inputBox = new RichTextBox();
        private readonly ToolStrip toolStrip = new ToolStrip();
        private EmotionForm emotionForm;
        private string currentUserID = "";

        public TextChatControl()
        {
            this.chatBox.Dock = DockStyle.Fill;
            this.chatBox.ReadOnly = true;
            this.chatBox.BackColor = Color.White;
            this.inputBox.Dock = DockStyle.Bottom;
            this.inputBox.Height = 90;
            this.inputBox.KeyDown += this.InputBox_KeyDown;
            this.toolStrip.Dock = DockStyle.Bottom;
            this.toolStrip.GripStyle = ToolStripGripStyle.Hidden;
            this.toolStrip.Items.Add("表情", null, this.FaceButton_Click);
            this.toolStrip.Items.Add("抖动", null, (sender, e) => this.RaiseButtonClick("抖动"));
            this.toolStrip.Items.Add("记录", null, (sender, e) => this.RaiseButtonClick("记录"));
            // The Fill control is added first, so it is laid out last. inputBox, added last, docks
            // at the very bottom, the toolbar sits above it, and the chat fills the rest.
            this.Controls.Add(this.chatBox);
            this.Controls.Add(this.toolStrip);
            this.Controls.Add(this.inputBox);
        }

        /// <summary>
        /// 工具栏的抖动（Result为"抖动"）与记录（"记录"）.
        /// </summary>
        public event EventHandler<Tool.Event.MyControlEventArgs> ButtonClick;

        /// <summary>
        /// 发送按钮：SelfTol.Tools.IFENTER为true时按Enter发送，为false时按Ctrl+Enter发送.
        /// </summary>
        public IButtonControl SendButton { get; set; }

        private void InputBox_KeyDown(object sender, KeyEventArgs e)
        {
            // Trace: when IFENTER is true, Enter without Ctrl sends; when it is false, only
            // Ctrl+Enter sends. With no SendButton, the key just edits the text.
            if (e.KeyCode == Keys.Enter && e.Control != SelfTol.Tools.IFENTER && this.SendButton != null)
            {
                e.SuppressKeyPress = true;
                this.SendButton.PerformClick();
            }
        }

        public void Initialize(string currentUserID, string friendName, string extra)
        {
            // Only the user ID is kept; it labels the messages sent from this control.
            this.currentUserID = currentUserID;
        }

        private void RaiseButtonClick(string result)
        {
            this.ButtonClick?.Invoke(this, new Tool.Event.MyControlEventArgs(true, result));
        }

        private void FaceButton_Click(object sender, EventArgs e)
        {
            if (this.emotionForm == null)
            {
                this.emotionForm = new EmotionForm();
                this.emotionForm.Initialize();
                this.emotionForm.EmotionClicked += this.InsertEmotion;
            }
            // Puts the picker's bottom edge on the toolbar's top. With Top 400 and height 200, it
            // goes at y 200 in control coordinates, which are then converted to screen
            // coordinates.
            this.emotionForm.Location = this.PointToScreen(new Point(0, this.toolStrip.Top - this.emotionForm.Height));
            this.emotionForm.Show();
            try
            {
                this.emotionForm.JiaZaiMouse();
            }
            catch (TypeLoadException)
            {
                // The global mouse hook exists only on Windows; elsewhere the picker hides when it loses focus.
            }
        }

        private void InsertEmotion(int index)
        {
            // Replaces the selection, so index 5 inserts "[/5]" at the caret; focus then returns
            // for typing.
            this.inputBox.SelectedText = "[/" + index + "]";
            this.inputBox.Focus();
        }

        /// <summary>
        /// 取出输入框的内容作为要发送的消息，并显示在对话记录中；输入框为空时返回null.
        /// </summary>
        public TextChatContract button_send_Click()
        {
            if (this.inputBox.TextLength == 0)
            {
                return null;
            }
            string text = this.inputBox.Text;
            SortedArray<int, uint> emotions = new SortedArray<int, uint>();
            bool hasEmotion = false;
            // Each search starts again two characters after the last "[/". In "[/[/3]" the first
            // candidate "[/3" fails to parse, and 3 is recorded at position 2.
            for (int start = text.IndexOf("[/"); start >= 0; start = text.IndexOf("[/", start + 2))
            {
                int end = text.IndexOf(']', start);
                uint index;
                // A code with no closing ']' or with non-numeric text stays plain text; "hi[/12]"
                // maps position 2 to 12.
                if (end > start && uint.TryParse(text.Substring(start + 2, end - start - 2), out index))
                {
                    emotions.Add(start, index);
                    hasEmotion = true;
                }
            }
            TextChatContract contract = new TextChatContract(text, hasEmotion, emotions, this.inputBox.Font, this.inputBox.ForeColor);
            // The RTF is kept with the text; AppendMessage uses it only when ContainsForeignObject
            // is true.
            contract.Rtf = this.inputBox.Rtf;
            this.AppendMessage(this.currentUserID, contract, Color.SeaGreen);
            this.inputBox.Clear();
            return contract;
        }

        /// <summary>
        /// 显示对方发来的消息；可在任何线程上调用.
        /// </summary>
        public void ShowOtherTextChat(string userID, TextChatContract contract)
        {
            if (this.InvokeRequired)
            {
                // Re-enters on the UI thread without waiting, so the caller returns before the
                // message is shown.
                this.BeginInvoke(new Action<string, TextChatContract>(this.ShowOtherTextChat), userID, contract);
                return;
            }
            this.AppendMessage(userID, contract, Color.Blue);
        }

        private void AppendMessage(string userID, TextChatContract contract, Color headerColor)
        {
            this.chatBox.AppendRichText(string.Format("{0} {1}\n", userID, contract.TimeSended), null, null, headerColor);
            // Uses the RTF when the contract flags foreign objects and has RTF. Otherwise it draws
            // the text with its emotions, font and color.
            if (contract.ContainsForeignObject && contract.Rtf.Length > 0)
            {
                this.chatBox.AppendRtf(contract.Rtf);
            }
            else
            {
                this.chatBox.AppendRichText(contract.Text, contract.Font, contract.LocalEmotionArray, contract.ForeColor);
            }
            this.chatBox.AppendText("\n");
            this.chatBox.ScrollToCaret();
        }
    }
}
