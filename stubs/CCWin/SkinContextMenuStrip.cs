// Stand-in for the CCWin skin library's SkinContextMenuStrip: a plain ContextMenuStrip that keeps its colors.
using System.Drawing;
using System.Windows.Forms;
using CCWin.SkinClass;

namespace CCWin.SkinControl
{
    /// <summary>Skinned menu: Back and Fore are its BackColor and ForeColor; the rest is only kept.</summary>
    public class SkinContextMenuStrip : ContextMenuStrip
    {
        public Color Back
        {
            get => this.BackColor;
            set => this.BackColor = value;
        }

        public Color Fore
        {
            get => this.ForeColor;
            set => this.ForeColor = value;
        }

        public Color Arrow { get; set; }

        public Color Base { get; set; }

        public Color DropDownImageSeparator { get; set; }

        public Color HoverFore { get; set; }

        public Color ItemBorder { get; set; }

        public Color ItemHover { get; set; }

        public Color ItemPressed { get; set; }

        public Color ItemSplitter { get; set; }

        public Color TitleColor { get; set; }

        public int BackRadius { get; set; }

        public int ItemRadius { get; set; }

        public int TitleRadius { get; set; }

        public bool ItemAnamorphosis { get; set; }

        public bool ItemBorderShow { get; set; }

        public bool TitleAnamorphosis { get; set; }

        public RoundStyle ItemRadiusStyle { get; set; }

        public RoundStyle RadiusStyle { get; set; }

        public RoundStyle TitleRadiusStyle { get; set; }
    }
}
