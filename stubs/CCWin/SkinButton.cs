// Stand-in for the CCWin skin library's SkinButton: a plain Button that can draw an image per mouse state.
using System.Drawing;
using System.Windows.Forms;
using CCWin.SkinClass;

namespace CCWin.SkinControl
{
    /// <summary>Skinned button: with DrawType Img and an image, draws it stretched and the Text on top.</summary>
    public class SkinButton : Button, IStateControl
    {
        private ControlState controlState;

        public SkinButton()
        {
            StateImage.Track(this);
        }

        /// <summary>Base color (only kept).</summary>
        public Color BaseColor { get; set; }

        public ControlState ControlState
        {
            get => this.controlState;
            set
            {
                this.controlState = value;
                this.Invalidate();
            }
        }

        public Image DownBack { get; set; }

        public Image MouseBack { get; set; }

        public Image NormlBack { get; set; }

        public DrawStyle DrawType { get; set; }

        protected override void OnPaint(PaintEventArgs e)
        {
            Image image = StateImage.Pick(this.controlState, this.NormlBack, this.MouseBack, this.DownBack);
            if (this.DrawType != DrawStyle.Img || image == null)
            {
                base.OnPaint(e);
                return;
            }
            e.Graphics.DrawImage(image, this.ClientRectangle);
            Color color = this.Enabled ? this.ForeColor : SystemColors.GrayText;
            TextFormatFlags flags = TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter | TextFormatFlags.SingleLine;
            TextRenderer.DrawText(e.Graphics, this.Text, this.Font, this.ClientRectangle, color, flags);
        }
    }
}
