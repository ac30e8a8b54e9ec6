// Stand-in for the CCWin skin library's watermark text box (SkinTextBox.SkinTxt).
using System;
using System.Drawing;
using System.Windows.Forms;

namespace CCWin.SkinControl
{
    /// <summary>Text box that draws WaterText in WaterColor while it is empty and unfocused.</summary>
    public class WaterTextBox : TextBox
    {
        private const int WmPaint = 0x000F;

        public Color WaterColor { get; set; } = Color.DarkGray;

        public string WaterText { get; set; } = string.Empty;

        protected override void OnGotFocus(EventArgs e)
        {
            base.OnGotFocus(e);
            this.Invalidate();
        }

        protected override void OnLostFocus(EventArgs e)
        {
            base.OnLostFocus(e);
            this.Invalidate();
        }

        protected override void WndProc(ref Message m)
        {
            base.WndProc(ref m);
            if (m.Msg == WmPaint && this.TextLength == 0 && !this.Focused && !string.IsNullOrEmpty(this.WaterText))
            {
                using (Graphics g = this.CreateGraphics())
                {
                    TextRenderer.DrawText(g, this.WaterText, this.Font, this.ClientRectangle, this.WaterColor, TextFormatFlags.NoPrefix);
                }
            }
        }
    }
}
