// Stand-in for the CCWin skin library's SkinTextBox: a bordered box hosting an inner WaterTextBox.
using System;
using System.Drawing;
using System.Windows.Forms;
using CCWin.SkinClass;

namespace CCWin.SkinControl
{
    /// <summary>Skinned text box: draws NormlBack/MouseBack, or a plain border, around SkinTxt.</summary>
    public class SkinTextBox : Control
    {
        private readonly WaterTextBox skinTxt = new WaterTextBox();
        private ControlState mouseState;

        public SkinTextBox()
        {
            this.SetStyle(ControlStyles.SupportsTransparentBackColor | ControlStyles.ResizeRedraw, true);
            this.MouseEnter += this.UpdateMouseState;
            this.MouseLeave += this.UpdateMouseState;
            this.skinTxt.MouseEnter += this.UpdateMouseState;
            this.skinTxt.MouseLeave += this.UpdateMouseState;
            this.Controls.Add(this.skinTxt);
        }

        /// <summary>The inner text box.</summary>
        public WaterTextBox SkinTxt
        {
            get => this.skinTxt;
        }

        /// <summary>Icon image (only kept).</summary>
        public Image Icon { get; set; }

        public bool IconIsButton { get; set; }

        public ControlState IconMouseState { get; set; }

        public ControlState MouseState
        {
            get => this.mouseState;
            set
            {
                this.mouseState = value;
                this.Invalidate();
            }
        }

        public Image MouseBack { get; set; }

        public Image NormlBack { get; set; }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            Image image = StateImage.Pick(this.mouseState, this.NormlBack, this.MouseBack, null);
            if (image != null)
            {
                e.Graphics.DrawImage(image, this.ClientRectangle);
            }
            else
            {
                ControlPaint.DrawBorder(e.Graphics, this.ClientRectangle, SystemColors.ControlDark, ButtonBorderStyle.Solid);
            }
        }

        private void UpdateMouseState(object sender, EventArgs e)
        {
            bool inside = this.ClientRectangle.Contains(this.PointToClient(Control.MousePosition));
            this.MouseState = inside ? ControlState.Highlight : ControlState.Normal;
        }
    }
}
