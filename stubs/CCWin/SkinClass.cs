// Stand-in for the CCWin skin library's SkinClass enums, plus a small mouse-state helper.
using System.Drawing;
using System.Windows.Forms;

namespace CCWin.SkinClass
{
    /// <summary>Mouse state of a control.</summary>
    public enum ControlState
    {
        Normal,
        Highlight,
        Pressed
    }

    /// <summary>Rounded-corner style.</summary>
    public enum RoundStyle
    {
        None,
        All
    }

    internal interface IStateControl
    {
        ControlState ControlState { get; set; }
    }

    internal static class StateImage
    {
        /// <summary>Down image while pressed, mouse image while highlighted, else (or if unset) the normal one.</summary>
        public static Image Pick(ControlState state, Image normal, Image mouse, Image down)
        {
            if (state == ControlState.Pressed && down != null)
            {
                return down;
            }
            if (state != ControlState.Normal && mouse != null)
            {
                return mouse;
            }
            return normal;
        }

        /// <summary>Keeps the control's ControlState in step with the mouse.</summary>
        public static void Track<T>(T c) where T : Control, IStateControl
        {
            c.MouseEnter += (s, e) => c.ControlState = ControlState.Highlight;
            c.MouseLeave += (s, e) => c.ControlState = ControlState.Normal;
            c.MouseDown += (s, e) => c.ControlState = e.Button == MouseButtons.Left ? ControlState.Pressed : c.ControlState;
            c.MouseUp += (s, e) => c.ControlState = c.ClientRectangle.Contains(e.Location) ? ControlState.Highlight : ControlState.Normal;
        }
    }
}
