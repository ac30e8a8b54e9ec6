// Stand-in for the ESBasic library's FaceEmotionBoard: a grid of face images; a click raises the face's index.
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace ESBasic.Widget
{
    public class FaceEmotionBoard : Control
    {
        private List<Image> images = new List<Image>();

        public FaceEmotionBoard()
        {
            this.CountPerLine = 15;
            this.ImageLength = 24;
            this.Span = 4;
            this.DoubleBuffered = true;
        }

        /// <summary>
        /// Raised with the 0-based index of the clicked face.
        /// </summary>
        public event CbSimpleInt EmotionClicked;

        public int CountPerLine { get; set; }

        public int ImageLength { get; set; }

        public int Span { get; set; }

        public void Initialize(List<Image> emotions)
        {
            this.images = emotions;
        }

        private Rectangle GetCell(int index)
        {
            int step = this.ImageLength + this.Span;
            return new Rectangle(this.Span + (index % this.CountPerLine) * step, this.Span + (index / this.CountPerLine) * step, this.ImageLength, this.ImageLength);
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            for (int i = 0; i < this.images.Count; i++)
            {
                Rectangle cell = this.GetCell(i);
                e.Graphics.DrawImage(this.images[i], cell);
                e.Graphics.DrawRectangle(Pens.LightGray, cell);
            }
        }

        protected override void OnMouseClick(MouseEventArgs e)
        {
            base.OnMouseClick(e);
            for (int i = 0; i < this.images.Count; i++)
            {
                if (this.GetCell(i).Contains(e.Location))
                {
                    this.EmotionClicked?.Invoke(i);
                    return;
                }
            }
        }
    }
}
