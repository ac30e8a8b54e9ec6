/*
 * Converts text to and from bytes as UTF-8 through one shared instance handed out by GetInstance;
 * the private constructor keeps other instances from being made.
 */
namespace App.Encoding
{
    /// <summary>
    /// UTF-8 转换器，全进程共用一个实例.
    /// </summary>
    internal sealed class UTF8Encoder : ContractFormatter
    {
        private static readonly UTF8Encoder instance = new UTF8Encoder();

        private UTF8Encoder()
        {
        }

        public static UTF8Encoder GetInstance()
        {
            return instance;
        }

        public byte[] GetBytes(string text)
        {
            return System.Text.Encoding.UTF8.GetBytes(text);
        }

        /// <summary>
        /// Decodes only count bytes from offset, so a partly filled receive buffer can be decoded
        /// in place without copying.
        /// </summary>
        public string GetString(byte[] buffer, int offset, int count)
        {
            return System.Text.Encoding.UTF8.GetString(buffer, offset, count);
        }
    }
}
