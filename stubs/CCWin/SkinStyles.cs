// Stand-in for the CCWin skin library's SkinControl style enums.
namespace CCWin.SkinControl
{
    /// <summary>How a SkinButton is drawn.</summary>
    public enum DrawStyle
    {
        None,
        Img
    }

    /// <summary>Art-text style of a SkinLabel.</summary>
    public enum ArtTextStyle
    {
        None,
        Anamorphosis
    }
}
