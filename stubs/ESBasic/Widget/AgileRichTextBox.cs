// Stand-in for the ESBasic library's AgileRichTextBox: a RichTextBox that appends coloured text or RTF at its end.
using System.Drawing;
using System.Windows.Forms;
using ESBasic.Collections;

namespace ESBasic.Widget
{
    public class AgileRichTextBox : RichTextBox
    {
        /// <summary>
        /// Appends text in the given colour, and in the given font when one is given. Faces stay as
        /// the text they are written with; emotions (their positions) is not drawn.
        /// </summary>
        public void AppendRichText(string text, Font font, SortedArray<int, uint> emotions, Color color)
        {
            int start = this.TextLength;
            this.AppendText(text);
            this.Select(start, text.Length);
            this.SelectionColor = color;
            if (font != null)
            {
                this.SelectionFont = font;
            }
            this.Select(this.TextLength, 0);
        }

        public void AppendRtf(string rtf)
        {
            this.Select(this.TextLength, 0);
            this.SelectedRtf = rtf;
        }
    }
}
