/*
 * Declares the conversion between contract text and wire bytes, used both to encode strings and to
 * decode a slice of a buffer.
 */
namespace App.Encoding
{
    /// <summary>
    /// 文本与字节之间的转换.
    /// </summary>
    internal interface ContractFormatter
    {
        byte[] GetBytes(string text);

        string GetString(byte[] buffer, int offset, int count);
    }
}
