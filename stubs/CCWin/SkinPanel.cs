// Stand-in for the CCWin skin library's SkinPanel: a plain Panel that draws the image for its mouse state.
using System.Drawing;
using System.Windows.Forms;
using CCWin.SkinClass;

namespace CCWin.SkinControl
{
    /// <summary>Skinned panel: draws NormlBack, MouseBack while hovered or DownBack while pressed.</summary>
    public class SkinPanel : Panel, IStateControl
    {
        private ControlState controlState;

        public SkinPanel()
        {
            StateImage.Track(this);
        }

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

        /// <summary>Corner radius (only kept).</summary>
        public int Radius { get; set; }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            Image image = StateImage.Pick(this.controlState, this.NormlBack, this.MouseBack, this.DownBack);
            if (image != null)
            {
                e.Graphics.DrawImage(image, this.ClientRectangle);
            }
        }
    }
}
