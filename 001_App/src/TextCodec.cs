/// <summary>
/// No decoder: the framework's hidden string literals are kept as written, so
/// DecodeBase64Unicode hands back its argument unchanged. Equal literals stay equal.
/// </summary>
internal static class TextCodec
{
    public static string DecodeBase64Unicode(string s)
    {
        return s;
    }
}
