using App.Encoding;

namespace Envelopes
{
    /// <summary>
    /// 文本消息头，StringEncoder负责文本与字节之间的转换.
    /// </summary>
    internal interface MessageFormat : ResponseContext
    {
        /// <summary>
        /// MessageInfo always returns the shared UTF-8 encoder.
        /// </summary>
        ContractFormatter StringEncoder { get; }
    }
}
