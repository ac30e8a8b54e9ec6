// Stand-in for the CCWin skin library's SkinLabel: a plain Label that keeps its art-text settings.
using System.Drawing;
using System.Windows.Forms;

namespace CCWin.SkinControl
{
    /// <summary>Skinned label: the art-text settings are only kept.</summary>
    public class SkinLabel : Label
    {
        public ArtTextStyle ArtTextStyle { get; set; }

        public Color BorderColor { get; set; }

        public int BorderSize { get; set; }
    }
}
