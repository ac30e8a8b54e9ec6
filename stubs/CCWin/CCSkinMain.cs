// Stand-in for the CCWin skin library's CCSkinMain: a plain Form that keeps its skin images and draws Back.
using System.Drawing;
using System.Windows.Forms;

namespace CCWin
{
    /// <summary>Skinned form: draws Back stretched as its background; the button images are only kept.</summary>
    public class CCSkinMain : Form
    {
        private Image back;

        public CCSkinMain()
        {
            this.ShowDrawIcon = true;
            this.SetStyle(ControlStyles.ResizeRedraw, true);
        }

        public Image Back
        {
            get => this.back;
            set
            {
                this.back = value;
                this.Invalidate();
            }
        }

        public Image CloseDownBack { get; set; }

        public Image CloseMouseBack { get; set; }

        public Image CloseNormlBack { get; set; }

        public Image MaxDownBack { get; set; }

        public Image MaxMouseBack { get; set; }

        public Image MaxNormlBack { get; set; }

        public Image MiniDownBack { get; set; }

        public Image MiniMouseBack { get; set; }

        public Image MiniNormlBack { get; set; }

        public Image RestoreDownBack { get; set; }

        public Image RestoreMouseBack { get; set; }

        public Image RestoreNormlBack { get; set; }

        public Image SysBottomDown { get; set; }

        public Image SysBottomMouse { get; set; }

        public Image SysBottomNorml { get; set; }

        public bool ShowDrawIcon { get; set; }

        protected override void OnPaintBackground(PaintEventArgs e)
        {
            base.OnPaintBackground(e);
            if (this.back != null)
            {
                e.Graphics.DrawImage(this.back, this.ClientRectangle);
            }
        }
    }
}
